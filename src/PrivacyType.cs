/// <summary>
/// Document shown by the privacy screen.
/// </summary>
public enum PrivacyType
{
    Privacy,
    UseAgreement,
}
