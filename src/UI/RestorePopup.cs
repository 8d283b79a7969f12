/*
 * Offers to replace current progress with a given UserData. Init must run first to store it and
 * show its unlock level in the prompt. Restoring serializes the data with BinaryFormatter, saves
 * it under the "UserData" PlayerPrefs key, then restarts the game.
 */
using System;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using Manager;
using UnityEngine;
using UnityEngine.UI;

namespace UI
{
    public class RestorePopup : Popup
    {
        private UserData _userData;

        public Text ContentText;

        public void KeepCurrentButton()
        {
            CloseButtonOn();
        }

        public void RestoreProgressButton()
        {
            MemoryStream memoryStream = new MemoryStream();
            BinaryFormatter binaryFormatter = new BinaryFormatter();
            binaryFormatter.Serialize(memoryStream, _userData);
            // PlayerPrefs stores strings, so the serialized bytes are Base64-encoded.
            PlayerPrefs.SetString("UserData", Convert.ToBase64String(memoryStream.ToArray()));
            
            GameController.instance.RestartGame();
        }

        public void Init(UserData userData)
        {
            _userData = userData;
            ContentText.text = $"Do you want to restore your\nprogress with gnome <color=#E07949>level {_userData.unlockLevel}</color>?\nProgress in the current game\nwill be lost.";
        }
        
    }
}
