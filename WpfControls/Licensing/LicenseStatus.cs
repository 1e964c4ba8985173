namespace WpfControls.Licensing
{
    /// <summary>
    /// State of the license held by LicensingLogic.Status.
    /// </summary>
    public enum LicenseStatus { NotInitialized, Error, Demo, Expired, Valid, Extended, Permanent }
}
