/*
 * Hosts a WPF WebBrowser that runs an OpenID Connect sign-in against configured endpoints and
 * turns the result into the application's signed-in user. The static constructor reads the
 * endpoint settings, builds the authorize and end-session URLs once per process and sets the
 * process-wide web proxy. The Navigating handler watches every page change: it reads the email
 * from the login form, intercepts the callback address to parse tokens and check the state, then
 * creates the access client, registers it with the service locator and copies the user profile
 * into UserAccountManager before raising LoggedIn. A failed profile lookup leads to StartLogout,
 * and when Navigated sees the logout endpoint it calls StartLogin again, so the control loops back
 * to a fresh sign-in.
 */
using mshtml;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Diagnostics;
using System.Linq;
using System.Net.Configuration;
using System.Security;
using System.Security.Cryptography;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Navigation;

using CommonServiceLocator.NinjectAdapter;
using IdentityModel.Client;
using log4net;

using TORVOVO.Core;
using TORVOVO.Enterprise.Client;
using TORVOVO.Enterprise.Contracts;
using TORVOVO.Enterprise.Logging;
using TORVOVO.Presentation;
using TORVOVO.Shell.Properties;
using TORVOVO.Shell.Services.Host;

using Ninject.Syntax;

using VELMENIXNinjectServiceLocator = TORVOVO.Core.ServiceLocation.VELMENIXNinjectServiceLocator;

namespace TORVOVO.Shell
{
  public partial class EnterpriseLoginControl : UserControl
  {
    private const string CONTACT_US = "/contact";
    private const string SIGN_UP = "/account/signup";

    /// <summary>
    /// Shared by all instances and created in the static constructor, so it is available before any
    /// settings check can throw.
    /// </summary>
    private static readonly ILog _logger;

    private static readonly string AuthorizeEndpoint;
    private static readonly string LoginEndpoint;
    private static readonly string EndSessionEndpoint;
    private static readonly string LogoutEndpoint;
    private static readonly string ClientId;

    /// <summary>
    /// Generated once per process, so every login attempt from any instance sends and expects the
    /// same state and nonce.
    /// </summary>
    private static readonly string LoginState;
    private static readonly string LoginNonce;

    private static readonly Uri CallbackUri;
    private static readonly Uri LoginUri;
    private static readonly Uri LogoutUri;

    private static readonly string _gatewayUrl;

    private IEnterpriseUserAccessClient _accessClient;
    /// <summary>
    /// Holds the parsed callback response, or null after a state mismatch; it is rebuilt on every
    /// callback.
    /// </summary>
    private AuthorizeResponse _authorizedResponse;

    /// <summary>
    /// Runs once, before first use of the type; any of the five settings that is missing or blank
    /// throws, which surfaces as a TypeInitializationException wherever the control is first
    /// touched. Outside the enterprise edition every endpoint field stays null.
    /// </summary>
    static EnterpriseLoginControl()
    {
      _logger = BWServiceLocator.Current.GetLogger<EnterpriseLoginControl>();

      if (App.Instance.IsEnterpriseEdition)
      {
        AuthorizeEndpoint = ConfigurationManager.AppSettings["SyranexWorksAuthorizeEndpoint"];
        if (string.IsNullOrWhiteSpace(AuthorizeEndpoint))
        {
          throw new Exception("Invalid AuthorizeEndpoint specified.");
        }

        LoginEndpoint = ConfigurationManager.AppSettings["SyranexWorksLoginEndpoint"];
        if (string.IsNullOrWhiteSpace(LoginEndpoint))
        {
          throw new Exception("Invalid LoginEndpoint specified.");
        }

        EndSessionEndpoint = ConfigurationManager.AppSettings["SyranexWorksEndSessionEndpoint"];
        if (string.IsNullOrWhiteSpace(EndSessionEndpoint))
        {
          throw new Exception("Invalid EndSessionEndpoint specified.");
        }

        LogoutEndpoint = ConfigurationManager.AppSettings["SyranexWorksLogoutEndpoint"];
        if (string.IsNullOrWhiteSpace(LogoutEndpoint))
        {
          throw new Exception("Invalid LogoutEndpoint specified.");
        }

        ClientId = ConfigurationManager.AppSettings["SyranexWorksClientId"];
        if (string.IsNullOrWhiteSpace(ClientId))
        {
          throw new Exception("Invalid ClientId specified.");
        }

        // A custom-scheme address that no server answers; it only serves as a marker the
        // Navigating handler recognises and cancels.
        CallbackUri = new Uri("oob://localhost/wpf.webview.client");

        _gatewayUrl = ConfigurationManager.AppSettings["GatewayUrl"];

        LoginState = CreateRandomValue();
        LoginNonce = CreateRandomValue();

        // With response mode form_post the identity server returns the tokens as a posted HTML
        // form to the callback address, rather than in the URL.
        LoginUri = new Uri(new RequestUrl(AuthorizeEndpoint)
                    .CreateAuthorizeUrl(ClientId,
                                        "id_token token",
                                        "access_token_modified offline_access openid profile email",
                                        CallbackUri.AbsoluteUri,
                                        LoginState,
                                        LoginNonce,
                                        responseMode: "form_post"));


        // The identity token hint is read once here, so this logout URL carries whatever token
        // UserAccountManager held when the type was initialised. Redirecting after logout to the
        // login URL sends the browser straight into a new sign-in.
        LogoutUri = new Uri(new RequestUrl(EndSessionEndpoint)
                        .Create(new Parameters(new Dictionary<string, string>
                        {
                          { "id_token_hint", App.Instance.UserAccountManager.IdentityToken },
                          { "post_logout_redirect_uri", LoginUri.AbsoluteUri }
                        })));

        // Ensure the stock WPF webbrowser proxy is configured, in case the user has selected this proxy method.
        try
        {
          // A proxy configuration failure is only logged, so the login page can still load through
          // whatever proxy was already in place.
          var proxyConfiguration = (DefaultProxySection)ConfigurationManager.GetSection("system.net/defaultProxy");
          var proxyAddress = proxyConfiguration?.Proxy?.ProxyAddress;

          // Setting the default proxy automatically sets the default *web* proxy, which the WebBrowser control uses.
          if (proxyAddress != null)
          {
            var url = proxyAddress.ToString();

            // Use the configured proxy.
            System.Net.WebRequest.DefaultWebProxy = new System.Net.WebProxy(url);
            _logger.Debug($"EnterpriseLoginControl changed default proxy to: {url}");
          }

          // Determine the proxy that will service the request at the specified endpoint.
          var proxyUsed = System.Net.WebRequest.DefaultWebProxy.GetProxy(new Uri(LoginEndpoint));
          if (proxyUsed != null)
          {
            _logger.Debug($"EnterpriseLoginControl login is using proxy: {proxyUsed}");
          }
        }
        catch (Exception exception)
        {
          _logger.Error("Error configuring proxy:", exception);
        }
      }
    }

    /// <summary>
    /// Handlers are attached and sign-in starts only in the enterprise edition; in other editions
    /// the control stays idle.
    /// </summary>
    public EnterpriseLoginControl()
    {
      InitializeComponent();

      if(App.Instance.IsEnterpriseEdition)
      {
        LoginWebView.Navigating += LoginWebView_Navigating;
        LoginWebView.Navigated += LoginWebView_Navigated;

        StartLogin();
      }
    }

    public event EventHandler LoggedIn;

    /// <summary>
    /// Marks the login as pending before navigating, so other code can see a sign-in is under way
    /// while the page loads.
    /// </summary>
    public void StartLogin()
    {
      ClearExistingCredentials();

      App.Instance.UserAccountManager.LoginPending = true;
      LoginWebView.Navigate(LoginUri);
    }

    public void StartLogout()
    {
      ClearExistingCredentials();

      LoginWebView.Navigate(LogoutUri);
    }

    /// <summary>
    /// The first two branches each return; the remaining checks (contact, sign-up, end session) are
    /// independent, so one URL can trigger more than one of them.
    /// </summary>
    private async void LoginWebView_Navigating(object sender, NavigatingCancelEventArgs e)
    {
      // When the form is submitted to the login endpoint, Document is still the login page being
      // left, so the typed email can be read from its "email" field.
      if(e.Uri.ToString().StartsWith(LoginEndpoint))
      {
        IHTMLDocument3 hTMLDocument = ((WebBrowser)sender).Document as IHTMLDocument3;
        if (hTMLDocument != null)
        {
          Mouse.SetCursor(Cursors.Wait);
          IHTMLElement element = hTMLDocument.getElementById("email");
          if (element != null)
          {
            var email = element.getAttribute("value") as string;
            if (!string.IsNullOrWhiteSpace(email))
            {
              // If the account email doesn't match the login email, then the two accounts must be separated since the toolbar
              // can only be associated with one Syranex ID at a time.
              if (!string.IsNullOrWhiteSpace(App.Instance.UserAccountManager.Email) &&
                  (string.Compare(App.Instance.UserAccountManager.Email, email, StringComparison.InvariantCultureIgnoreCase) != 0))
              {
                App.Instance.UserAccountManager.InvalidateAccount();
              }

              App.Instance.UserAccountManager.Email = email;
            }
            else
            {
              _logger.Error($"Email that the user logged in with was found, but lacked a valid value.");
            }
          }
          else
          {
            _logger.Error("Email that the user logged in with was not found on the page.");
          }
        }

        return;
      }

      // Cancelling this navigation keeps the browser from trying to load the callback address; the
      // tokens are taken from the URL or from the page instead.
      if (e.Uri.ToString().StartsWith(CallbackUri.AbsoluteUri))
      {
        if (e.Uri.AbsoluteUri.Contains("#"))
        {
          _authorizedResponse = new AuthorizeResponse(e.Uri.AbsoluteUri);
        }
        else
        {
          // The tokens are not returned in a hashed url, so they are read from the posted form inputs.
          var elements = ((IHTMLDocument3)((WebBrowser)sender).Document).getElementsByTagName("INPUT").OfType<IHTMLElement>();
          
          // Rebuilds the posted fields as a query string that AuthorizeResponse can parse, e.g.
          // inputs id_token=abc and state=xyz give "?id_token=abc&state=xyz&", trimmed to
          // "?id_token=abc&state=xyz".
          var redirectUrl = "?";
          foreach (var element in elements)
          {
            redirectUrl += element.getAttribute("name") + "=";
            redirectUrl += element.getAttribute("value") + "&";
          }
          redirectUrl = redirectUrl.TrimEnd('&');

          _authorizedResponse = new AuthorizeResponse(redirectUrl);
        }
        e.Cancel = true;

        // The state must match LoginState exactly (ordinal, case-sensitive); otherwise the
        // response is discarded and a new login begins.
        if (!string.Equals(_authorizedResponse.State, LoginState, StringComparison.Ordinal))
        {
          _logger.Error("The authorization response did not match the login request.");
          _authorizedResponse = null;
          Mouse.SetCursor(Cursors.Arrow);
          StartLogin();
          return;
        }

        App.Instance.UserAccountManager.ConfigToken(_authorizedResponse);

        var userProfile = default(UserAccessProfile);
        try
        {
          var logger = new EnterpriseClientLogger(BWServiceLocator.Current.GetLogger<EnterpriseLoginControl>());

          // Initialize the enterprise user access client.
          _accessClient = new VelmenixEnterpriseUserAccessClient(_gatewayUrl,
                                                            App.Instance.UserAccountManager.AccessToken,
                                                            new CredentialsFileCache(App.Instance.ProductEnvironment.AddinsCommonDataPath),
                                                            logger);
          
          // Make the client accessible through the service locator.
          (BWServiceLocator.Current as NinjectServiceLocator).Kernel.Rebind<IEnterpriseUserAccessClient>().ToConstant(_accessClient);

          _accessClient.DeleteUserByEmail(App.Instance.UserAccountManager.Email);
          userProfile = await _accessClient.GetUserByEmailAsync(App.Instance.UserAccountManager.Email, true);

          // A missing profile or an empty Id is treated as a failure; the message differs only by
          // whether an email was captured from the login page.
          if (string.IsNullOrWhiteSpace(userProfile?.Id))
          {
            if (!string.IsNullOrWhiteSpace(App.Instance.UserAccountManager.Email))
            {
              throw new SecurityException($"The user profile for email address {App.Instance.UserAccountManager.Email} was not found.");
            }

            throw new SecurityException($"The user profile cannot be found due to missing email address.");
          }
        }
        catch (Exception exception)
        {
          _logger.Error("Unable to resolve the user's profile.", exception);

          var locator = BWServiceLocator.Current as VELMENIXNinjectServiceLocator;

          var userDialog = locator.GetInstance<MessageService>();
          userDialog?.Show(null, Properties.Resources.WebViewWindow_LoginError, "WeldaVik", MessageBoxButton.OK, MessageBoxImage.Error);

          // Removing the binding keeps other code from resolving a client for a user who failed to
          // sign in; StartLogout then ends the server session and, through the Navigated handler,
          // restarts the login.
          locator.Kernel.Unbind<IEnterpriseUserAccessClient>();
          StartLogout();
          return;
        }

        App.Instance.UserAccountManager.UserId = userProfile.Id;
        App.Instance.UserAccountManager.FirstName = userProfile.FirstName;
        App.Instance.UserAccountManager.LastName = userProfile.LastName;
        App.Instance.UserAccountManager.AccessRights = userProfile.AccessRights;
        // Only the first access right is used; when AccessRights is null or empty both the company
        // Id and Name are null.
        App.Instance.UserAccountManager.CompanyPermission = new CompanyPermission
        {
          CompanyId = userProfile.AccessRights?.FirstOrDefault()?.Company.Id,
          CompanyName = userProfile.AccessRights?.FirstOrDefault()?.Company.Name
        };
        
        LoggedIn?.Invoke(this, new EventArgs());

        Mouse.SetCursor(Cursors.Arrow);
        // The control hides itself once the user profile is stored and LoggedIn has been raised.
        Visibility = Visibility.Collapsed;

        return;
      }

      // Lowercased so the contact and sign-up checks match regardless of case; the lowercased
      // address is also what gets opened externally.
      var url = e.Uri.AbsoluteUri.ToLower();

      if (url.Contains(CONTACT_US))
      {
        e.Cancel = true;
        // Cancelling keeps the contact page out of the embedded browser; the URL is handed to the
        // shell, which opens it in the default browser.
        ProcessStartInfo startInfo = new ProcessStartInfo()
        {
          FileName = url
        };
        Process.Start(startInfo);
      }

      if (url.Contains(SIGN_UP))
      {
        this.BackButtonStackPanel.Visibility = Visibility.Visible;
      }

      // The local token is invalidated as soon as navigation to the end-session endpoint begins,
      // before the server responds.
      if (e.Uri.ToString().StartsWith(EndSessionEndpoint))
      {
        App.Instance.UserAccountManager.InvalidateToken();
      }
    }

    private void LoginWebView_Navigated(object sender, NavigationEventArgs e)
    {
      if (e.Uri.ToString().StartsWith(LogoutEndpoint))
      {
        // Runs only after the logout page has finished loading, so the new login does not
        // interrupt the logout navigation.
        Dispatcher.Invoke(StartLogin);
      }
    }

    private void btnClose_Click(object sender, RoutedEventArgs e)
    {
      Visibility = Visibility.Collapsed;
    }

    private void BackButton_Click(object sender, RoutedEventArgs e)
    {
      StartLogin();
      BackButtonStackPanel.Visibility = Visibility.Collapsed;
    }

    /// <summary>
    /// Turns 32 random bytes into 64 lowercase hex characters; for example, bytes 0x0A and 0xFF
    /// give "0A-FF", then "0AFF", then "0aff".
    /// </summary>
    private static string CreateRandomValue()
    {
      var bytes = new byte[32];
      using (var rng = new RNGCryptoServiceProvider())
      {
        rng.GetBytes(bytes);
      }
      return BitConverter.ToString(bytes).Replace("-", string.Empty).ToLowerInvariant();
    }

    /// <summary>
    /// Does nothing until a callback has created the access client. Errors are logged and swallowed
    /// so that StartLogin and StartLogout still navigate.
    /// </summary>
    private void ClearExistingCredentials()
    {
      try
      {
        if (_accessClient != null)
        {
          if (!string.IsNullOrWhiteSpace(App.Instance?.UserAccountManager?.Email))
          {
            _accessClient.DeleteUserByEmail(App.Instance.UserAccountManager.Email);
          }
        }
      }
      catch (Exception exception)
      {
        _logger.Error(exception.ToString());
      }
    }
  }
}
