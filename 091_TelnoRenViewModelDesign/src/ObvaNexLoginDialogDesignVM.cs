/*
 * Stands in for the login dialog at design time, with prefilled credentials and both the
 * create-account and forgot-login options turned on. The three commands stay null and CanTryLogin
 * stays false.
 */
using System.Windows.Input;
using MelraLin.WpfFramework.VM;
using TelnoRen.ViewModel.Interfaces;

namespace TelnoRen.ViewModel.Design;

public class ObvaNexLoginDialogDesignVM : ViewModelDialogBase, IObvaNexLoginDialogVM
{
    public ObvaNexLoginDialogDesignVM()
    {
        Username = "testusername";
        Password = "testpassword";
        ShowCreateNewAccount = true;
        ShowForgotLogin = true;
    }
    public bool CanTryLogin { get; private set; }
    public ICommand ForgotLoginCommand { get; private set; }
    public bool IsLoginFailed { get; set; }
    public bool IsLoginInProgress { get; set; }
    public bool IsLoginSuccess { get; set; }
    public string Password { get; set; }
    public bool RememberLoginDetails { get; set; }
    public ICommand TryLoginCommand { get; private set; }
    public ICommand CreateNewAccountCommand { get; private set; }
    public bool ShowCreateNewAccount { get; }
    public bool ShowForgotLogin { get; }
    public string Username { get; set; }
    /// <summary>
    /// Every column name yields an empty string, and so does Error, so any validation text read
    /// through these members is always empty.
    /// </summary>
    public string this[string columnName] => string.Empty;
    public string Error => string.Empty;
}
