using System;
using System.Threading.Tasks;

namespace RenraZo.Mobile.TalveTro.Services.Documents
{
    public interface IPdfLauncher
    {
        /// <summary>
        /// Runs download, which writes the file at filePath, then opens the file with the given
        /// title when download returns true.
        /// </summary>
        Task DownloadAndLaunch(string filePath, string title, Func<Task<bool>> download);
    }
}
