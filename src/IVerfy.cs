/*
 * Contract for validators that check a LicenseDTO and return a VerfyStatus.
 */
namespace DALLALIN.RMS.LicenseKey
{
    interface IVerfy
    {
        VerfyStatus Verify(LicenseDTO dto);
    }
}
