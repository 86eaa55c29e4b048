/*
 * Validator contract reduced to a single boolean check, CanExecute.
 */
using System.Security.Principal;
using ALService.Plugins;
using ALService.Examination.Results ;

namespace ALService.Examination.Validators
{
    public interface IValidator
    {
        bool CanExecute();
    }
}
