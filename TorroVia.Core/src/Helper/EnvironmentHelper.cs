namespace TorroVia.Core.Helper
{
    public static class EnvironmentHelper
    {
        /// <summary>The local application data folder of the user who is logged in (%LOCALAPPDATA%).</summary>
        public static string LoggedInLocalAppDataPath =>
            Environment.GetEnvironmentVariable("LOCALAPPDATA") ?? Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
    }
}
