/*
 * Checks a password with the service and returns the reply string, with a busy flag.
 */
namespace RenraZo.Mobile.TalveTro.Services.Commands
{
    using System.Threading.Tasks;

    public interface IValidatePasswordCommand
    {
        Task<string> ValidatePasswordAsync(string password);
        bool IsBusy { get; }
    }
}
