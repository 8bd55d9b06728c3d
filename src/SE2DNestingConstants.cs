namespace SE2DNestingInstaller
{
    public static class SE2DNestingConstants
    {
        // Set by SE2DNesting_Load.
        public static string SE_TWO_LETTER_LANGUAGE_CODE = "";
        public static string SE_LANGUAGE_CURRENT_CULTURE = "";
        public static string SE_2D_NESTING_INSTALL_ROOT_FOLDER = "";
        public static string SE_2D_NESTING_DEFAULT_INSTALL_LOCATION = "";

        // Folder name appended to the chosen install location.
        public const string SE_2D_NESTING_INSTALL_FOLDER = "2D Nesting";
        // The bundled setup, in the SE2dNestingMedia folder of the installation media.
        public const string SE_2D_NESTING_INSTALL_EXE = "setup.exe";
        // Machine-wide variable that records the licence file.
        public const string SE_2D_NESTING_ENV_VARIABLE = "SE2DNESTING_LICENSE_FILE";
    }
}
