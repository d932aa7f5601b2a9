/*
 * Submits a new password and returns the reply string, with a busy flag.
 */
namespace RenraZo.Mobile.TalveTro.Services.Commands
{
    using System.Threading.Tasks;

    public interface IUpdatePasswordCommand
    {
        Task<string> SubmitUpdatePasswordAsync(string password);
        bool IsBusy { get; }
    }
}
