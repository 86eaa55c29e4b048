/*
 * Gates a step on whether a registry value equals an expected string. The constructor fixes the
 * key, value name, expected text and fallback. CanExecute reads the registry on every call, so
 * later registry changes are seen.
 */
namespace ALService.Examination.Validators
{
  using global::ALService.Infrastructure;
  using Microsoft.Win32;
  using EllaVanLib;


  public class RegistryKeyValidator : IValidator
  {
    private string shouldBe;

    private string keyName;

    private string valueName;

    private string defaultValue;

    public bool CanExecute()
    {
      TraceLog.Instance.TraceInformation(TraceSubsystem.Extended, "Key Name = {0}, value Name = {1}, defaultValue = {2}, shouldBe = {3}", keyName, valueName, defaultValue, shouldBe);
      // A missing value or key yields defaultValue. The match is an exact, case-sensitive string
      // comparison.
      return (Registry.GetValue(keyName, valueName, defaultValue) ?? defaultValue).ToString() == shouldBe;
    }

    public RegistryKeyValidator(string keyName, string valueName, string shouldBe, string defaultValue)
    {
      // A null or empty key name falls back to the product's own key under HKEY_LOCAL_MACHINE,
      // found through DB_Utils. The three-argument constructor always takes this path.
      if (string.IsNullOrEmpty(keyName))
        keyName = DB_Utils.GetOrCreateWorkedRegistryKey("EllaVan\\" + global::ALService.Properties.Resources.ProductCode, Registry.LocalMachine).ToString();

      // Registry.GetValue throws ArgumentException unless this name begins with a valid root such
      // as HKEY_LOCAL_MACHINE.
      this.keyName = keyName;
      this.shouldBe = shouldBe;
      this.valueName = valueName;
      this.defaultValue = defaultValue;
    }

    public RegistryKeyValidator(string valueName, string shouldBe, string defaultValue)
      : this("", valueName, shouldBe, defaultValue)
    {
    }
  }
}
