/*
 * A validator whose CanExecute always returns true unless a subclass overrides it.
 */
namespace ALService.Examination.Validators
{
    internal class DefaultValidator : IValidator
    {
        public virtual bool CanExecute()
        {
            return true;
        }
    }
}
