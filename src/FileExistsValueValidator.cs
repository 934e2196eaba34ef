/*
 * Validation step that fails with a "license file missing" message unless FileName is non-blank
 * and names an existing file; the dto argument is not used.
 */
using System.IO;

namespace DALLALIN.RMS.LicenseKey
{
    class FileExistsValueValidator : IVerfy
    {
        public string FileName { get; set; }


        public FileExistsValueValidator() { }

        public FileExistsValueValidator(string file)
        {
            FileName = file;
        }

        public VerfyStatus Verify(LicenseDTO dto)
        {
            return VerfyStatus.Verfy(() =>
            {
                return !string.IsNullOrWhiteSpace(FileName) && File.Exists(FileName);
            }, "许可文件不存在");
        }
    }
}
