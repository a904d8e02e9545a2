namespace BralaRel
{
    /// <summary>
    /// Popup timeout in seconds as ClsMassge.SendPopup takes it; 정보 waits for the OK button.
    /// </summary>
    public enum DefMassge
    {
        정보 = 0
    }
}
