/*
 * Builds the achievement list popup. Init fills achievments with seven localized types, each with
 * three tier targets and reward coefficients. The first time OnEnable runs, it creates one
 * AchievementItem per type under scrollContent; on later enables it re-initializes the existing
 * rows. Because OnEnable reads achievments, Init must run before the popup is first enabled. Every
 * enable also hides the achievement notification.
 */
using System.Collections.Generic;
using UnityEngine;

namespace UI
{
    public class Achievements : Popup
    {
        /// <summary>
        /// One achievement definition. description is a format string whose {0} receives the
        /// current tier's target, and targetCount and coeficent are indexed by tier 0–2. Being a
        /// struct, it is copied into each item's Init.
        /// </summary>
        public struct AchievmentType
        {
            public string name;
            public string description;
            public int[] targetCount;
            public decimal[] coeficent;
        }

        public AchievementItem itemPrefab;
        public RectTransform scrollContent;

        public List<AchievementItem> items;
        public List<AchievmentType> achievments;

        public void Init()
        {
            // The position in this list is the achievement index, which AchievementItem uses to
            // read star, claimed and progress state from saved data; reordering entries changes
            // which saved values each row shows.
            achievments = new List<AchievmentType>
            {
                new AchievmentType
                {
                    name = I2.Loc.LocalizationManager.GetTranslation("Sheet1/Achivements_quest_title_1"),
                    description = I2.Loc.LocalizationManager.GetTranslation("Sheet1/Achivements_quest_desc_1"),
                    targetCount = new[] {10, 20, 35},
                    coeficent = new decimal[] {95, 200, 250}
                },
                new AchievmentType
                {
                    name = I2.Loc.LocalizationManager.GetTranslation("Sheet1/Achivements_quest_title_2"),
                    description = I2.Loc.LocalizationManager.GetTranslation("Sheet1/Achivements_quest_desc_2"),
                    targetCount = new[] {1710, 17330, 100910},
                    coeficent = new decimal[] {150, 200, 250}
                },
                new AchievmentType
                {
                    name = I2.Loc.LocalizationManager.GetTranslation("Sheet1/Achivements_quest_title_3"),
                    description = I2.Loc.LocalizationManager.GetTranslation("Sheet1/Achivements_quest_desc_3"),
                    targetCount = new[] {50, 500, 1000},
                    coeficent = new decimal[] {200, 300, 350}
                },
                new AchievmentType
                {
                    name = I2.Loc.LocalizationManager.GetTranslation("Sheet1/Achivements_quest_title_4"),
                    description = I2.Loc.LocalizationManager.GetTranslation("Sheet1/Achivements_quest_desc_4"),
                    targetCount = new[] {1200, 3000, 6000},
                    coeficent = new decimal[] {150, 200, 250}
                },
                
                new AchievmentType
                {
                    name = I2.Loc.LocalizationManager.GetTranslation("Sheet1/Achivements_quest_title_5"),
                    description = I2.Loc.LocalizationManager.GetTranslation("Sheet1/Achivements_quest_desc_5"),
                    targetCount = new[] {700, 6000, 2000000},
                    coeficent = new decimal[] {90, 220, 300}
                },
                new AchievmentType
                {
                    name = I2.Loc.LocalizationManager.GetTranslation("Sheet1/Achivements_quest_title_6"),
                    description = I2.Loc.LocalizationManager.GetTranslation("Sheet1/Achivements_quest_desc_6"),
                    targetCount = new[] {300, 3000, 9000},
                    coeficent = new decimal[] {95, 200, 250}
                },
                new AchievmentType
                {
                    name = I2.Loc.LocalizationManager.GetTranslation("Sheet1/Achivements_quest_title_7"),
                    description = I2.Loc.LocalizationManager.GetTranslation("Sheet1/Achivements_quest_desc_7"),
                    targetCount = new[] {40, 300, 600},
                    coeficent = new decimal[] {90, 220, 300}
                }
            };
        }

        private void OnEnable()
        {
            // Rows are created only when the list is null or empty, so a second enable reuses them
            // instead of adding duplicates.
            if (items == null || items.Count == 0)
            {
                items = new List<AchievementItem>();
                for (var i = 0; i < achievments.Count; i++)
                {
                    var item = Instantiate(itemPrefab, scrollContent);
                    item.Init(achievments[i], i);
                    items.Add(item);
                }
            }
            else
            {
                // Refreshes rows whose prices, progress or claim state changed while the popup was
                // closed. The loop runs over items.Count and indexes achievments with the same i.
                for (var i = 0; i < items.Count; i++) items[i].Init(achievments[i], i);
            }
            
            Manager.GameController.instance.HideAchievementNotification();

        }

        public void CloseButtonOn()
        {
            Manager.GameController.instance.ClosePopup(this);
        }

        public void OpenButtonOn()
        {
            Manager.GameController.instance.OpenPopup(this);
        }
    }
}
