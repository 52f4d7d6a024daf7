namespace WM_Passwords
{
    /// <summary>
    /// What the whole program shares.
    /// </summary>
    public static class Global
    {
        public static Settings Settings;
    }
}
