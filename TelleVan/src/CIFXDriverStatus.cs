namespace TelleVan
{
    /// <summary>Results of cifXDriver's Enable, Disable and IsDeviceDriverOK; every Fail is below Pass.</summary>
    public static class CIFXDriverStatus
    {
        public const int Pass = 0;
        public const int FailEnDisable = -1;
        public const int FailWrongDriver = -2;
        public const int FailNoDevice = -3;
        public const int FailNoSetupDriver = -4;
        public const int FailNoDeviceAndNoDriver = -5;
    }
}
