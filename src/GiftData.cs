/// <summary>
/// A gift package saved on a board frame. isWooden holds the package's isFromShop flag; the
/// package is a joystick (claw machine) or camera one when those flags are set, a gift otherwise.
/// </summary>
[System.Serializable]
public class GiftData
{
    public int frameIndex;
    public int level;
    public bool isWooden;
    public bool isJoystick;
    public bool isCamera;
}
