/*
 * Submits an email update as a UserRequest, returns a string and exposes IsBusy. It is declared
 * outside any namespace.
 */
using System.Threading.Tasks;
using RenraZo.Customer.Info.Nswag.Client.V4;

public interface IUpdateEmailCommand
{
    Task<string> SubmitUpdateEmailAsync(UserRequest request);
    bool IsBusy { get; }
}
