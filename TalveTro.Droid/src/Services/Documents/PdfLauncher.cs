using System;
using System.IO;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using RenraZo.Mobile.TalveTro.Services.Documents;

namespace TalveTro.Droid.Services.Documents
{
    /// <summary>
    /// Lets the caller's download write the PDF (under the cache folder), then hands the file to
    /// the phone's PDF viewer.
    /// </summary>
    public class PdfLauncher : IPdfLauncher
    {
        public async Task DownloadAndLaunch(string filePath, string title, Func<Task<bool>> download)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(filePath));
            if (!await download())
            {
                return;
            }

            var intent = new Intent(Intent.ActionView)
                .SetDataAndType(Android.Net.Uri.Parse(new Uri(filePath).AbsoluteUri), "application/pdf")
                .PutExtra("android.intent.extra.TITLE", title)
                .AddFlags(ActivityFlags.GrantReadUriPermission | ActivityFlags.NewTask);
            Application.Context.StartActivity(intent);
        }
    }
}
