/*
 * Runs a Xamarin.Forms login screen: bound properties hold the chosen user kind, workspace,
 * username and password, and lazily created commands run login, signup and forgot-password actions
 * against the page given to the constructor. Login calls UserApi.Login and merges the server's
 * answer into the first locally stored user row, clearing product, companion, order and
 * geolocation data when a different user signs in. It then saves the credentials to CrossSettings,
 * sets CRMApp.User, and either forces a password change or makes RootPage the main page.
 * Exceptions from these actions are shown in an alert on the page.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Threading.Tasks;
using Xamarin.Forms;

using CRM.Pages;
using CRM.CrossDevice;
using CRM.Services.Api;
using CRM.Repositories;
using System.Linq.Expressions;
using CRM.Extensions;
using Plugin.FirebasePushNotification;

namespace CRM.ViewModels
{
	public class LoginViewModel : BindableObject
	{		
		/// <summary>
		/// Used for alerts and modal navigation, so it must not be null.
		/// </summary>
		private Page page;
		public LoginViewModel(Page page)
		{
			this.page = page;
		}
		
		/// <summary>
		/// The placeholder doubles as the "nothing chosen" marker; ExecuteLoginCommand compares
		/// against the same literal, so both must change together.
		/// </summary>
		private object whoami = "I am ...";
		private string workspace = string.Empty;
		private string username = string.Empty;
		private string password = string.Empty;


		public const string WhoamiPropertyName = nameof(Whoami);
		public object Whoami
		{
			get { return whoami; }
			set { whoami = value;OnPropertyChanged(WhoamiPropertyName); }
		}
		
		/// <summary>
		/// WorkspacePropertyName, UsernamePropertyName and PasswordPropertyName are also the
		/// CrossSettings keys written after login, so renaming these properties changes the stored
		/// keys.
		/// </summary>
		public const string WorkspacePropertyName = nameof(Workspace);
		public string Workspace
		{
			get { return workspace; }
			set { workspace = value; OnPropertyChanged(WorkspacePropertyName); }
		}
		
		public const string UsernamePropertyName = nameof(Username);
		public string Username
		{
			get { return username; }
			set { username = value; OnPropertyChanged(UsernamePropertyName); }
		}

		public const string PasswordPropertyName = nameof(Password);
		public string Password
		{
			get { return password; }
			set { password = value; OnPropertyChanged(PasswordPropertyName); }
		}
		
		private Command loginCommand;
		public const string LoginCommandPropertyName = nameof(LoginCommand);
		public Command LoginCommand
		{
			// Created on first read and then reused, so every binding gets the same instance.
			get { return loginCommand ?? (loginCommand = new Command(async () => await ExecuteLoginCommand())); }
		}

		protected async Task ExecuteLoginCommand()
		{
			try
			{
				// A non-string selection becomes empty and, like the placeholder, makes the
				// command do nothing, not even show an alert.
				var whoami = Whoami as string;
				whoami ??= string.Empty;
				if (!string.IsNullOrEmpty(whoami) && !whoami.Equals("I am ...", StringComparison.InvariantCultureIgnoreCase))
				{
					CrossHUD.Current.Show("Validating...");
					var validKindList = (";,|".Split(new char[] { ';', ',', '|' }, StringSplitOptions.RemoveEmptyEntries)).Select(x => x.Trim().ToLower()).ToList();
					if (whoami.Equals("Distributor", StringComparison.InvariantCultureIgnoreCase) && validKindList != null && validKindList.Count > 0)
					{
						if (!validKindList.Contains(Username?.ToLower()))
						{
							throw new Exception("Invalid Login in this context!");
						}
					}

					if (whoami.Equals("Salesman", StringComparison.InvariantCultureIgnoreCase) && validKindList != null && validKindList.Count > 0)
					{
						if (!validKindList.Contains(Workspace?.ToLower()))
						{
							throw new Exception("Invalid Login in this context!");
						}
					}


					// For Retailer, Distributor or Both the username is sent as the workspace; for
					// example, Retailer with Username "shop1" logs in to workspace "shop1", while
					// Salesman sends the entered Workspace.
					var realmWorkspace = Workspace;
					if (whoami.Equals("Retailer", StringComparison.InvariantCultureIgnoreCase) || whoami.Equals("Distributor", StringComparison.InvariantCultureIgnoreCase) || whoami.Equals("Both", StringComparison.InvariantCultureIgnoreCase))
					{
						realmWorkspace = Username;
					}
					var response = await UserApi.Login(realmWorkspace, Username, Password, whoami);

					// A null response skips the local save but still leads to RootPage below.
					if (response != null)
					{
						bool IsNewCustomer = false;
						var usersRepo = CRMApp.db.Users;
						var userList = await usersRepo.GetAsync();
						var user = await usersRepo.GetAsync(x => x.Username == response.Username);
						var oldUser = user?.FirstOrDefault();
						// An empty table gets a new row added; a new username with stored rows
						// wipes the data tables and reuses the first row; a known username also
						// reuses the first row.
						if (oldUser == null && userList.Count() == 0)
						{
							oldUser = new Repositories.User();
							IsNewCustomer = true;
						}
						else if (oldUser == null && userList.Count() > 0)
						{
							await CRMApp.db.Products.Query().Where(x => x.Id > 0).DeleteAsync();
							await CRMApp.db.Companions.Query().Where(x => x.Id > 0).DeleteAsync();
							await CRMApp.db.Orders.Query().Where(x => x.Id > 0).DeleteAsync();
							await CRMApp.db.GeoLocations.Query().Where(x => x.Id > 0).DeleteAsync();
							oldUser = userList?.FirstOrDefault();
						}
						else if(oldUser != null && userList.Count() > 0)
						{
							oldUser = userList?.FirstOrDefault();
						}
						// localId is captured before ToUserEntity so the stored row's own key can
						// be restored after mapping.
						oldUser.UserKind = whoami;
						oldUser.Password = Password;
						var localId = oldUser.Id;
						oldUser = response.ToUserEntity(oldUser);
						if(IsNewCustomer)
						{
							oldUser.Id = 0;
							await usersRepo.AddAsync(oldUser);
						}
						else
						{
							// The stored row is overwritten, not the row of the server's Id.
							oldUser.Id = localId;
							await usersRepo.UpdateAsync(oldUser);
						}
						CRMApp.User = oldUser;
						CrossSettings.Current.AddOrUpdateValue(WorkspacePropertyName, oldUser.Workspace);
						CrossSettings.Current.AddOrUpdateValue(UsernamePropertyName, oldUser.Username);
						CrossSettings.Current.AddOrUpdateValue(PasswordPropertyName, oldUser.Password);
						CrossHUD.Current.Dismiss();

						// Only an explicit true forces the change; the saved password is removed
						// from settings, and the early return skips the normal navigation and push
						// registration.
						if (CRMApp.User.ChangePasswordOnLogon != null && CRMApp.User.ChangePasswordOnLogon.Value == true)
						{
							CrossSettings.Current.Remove(PasswordPropertyName);
							await usersRepo.UpdateAsync(oldUser);
							Application.Current.MainPage = new NewPassword(CRMApp.User, new RootPage(), true);
							return;
						}
						else
						{
							usersRepo = null;
							userList = null;
							oldUser = null;
						}
					}
					CrossHUD.Current.Dismiss();
					// Push registration is not awaited and runs only when connected, with a token
					// and a user; its failures are swallowed so login still completes.
					Task.Run(async () => {
						try
						{
							if (CrossConnectivity.Current.IsConnected && !string.IsNullOrEmpty(CrossFirebasePushNotification.Current.Token) && CRMApp.User != null)
								await UserApi.UpdateRegistration(CRMApp.User.Workspace, CRMApp.User.Username, CRMApp.User.Password, CRMApp.User.UserKind, CrossFirebasePushNotification.Current.Token);
						}
						catch
						{ /* ignore exception for register push notification */ }
					}).ConfigureAwait(false);
					// The main page is replaced on the UI thread.
					Device.BeginInvokeOnMainThread(() =>
					{
						Application.Current.MainPage = new RootPage();
					});
				}
			}
			catch (Exception ex)
			{
				// The HUD is dismissed again because the exception may occur after Show.
				CrossHUD.Current.Dismiss();
				await page.DisplayAlert("Login Failed", ex.Message, "Ok");
			}
		}

		private Command signupCommand;
		public const string SignupCommandPropertyName = nameof(SignupCommand);
		public Command SignupCommand
		{
			get { return signupCommand ?? (signupCommand = new Command(async () => await ExecuteSignupCommand())); }
		}

		protected async Task ExecuteSignupCommand()
		{
			try
			{
				await page.Navigation.PushModalAsync(new Signup());
			}
			catch (Exception ex)
			{
				await page.DisplayAlert("Signup Failed", ex.Message, "Ok");
			}
		}


		private Command forgotCommand;
		public const string ForgotCommandPropertyName = nameof(ForgotCommand);
		public Command ForgotCommand
		{
			get { return forgotCommand ?? (forgotCommand = new Command(async () => await ExecuteForgotCommand())); }
		}

		protected async Task ExecuteForgotCommand()
		{
			try
			{
				// NewPassword opens here without a user or follow-up page, and with false where
				// the forced change in login passes true.
				await page.Navigation.PushModalAsync(new NewPassword(null, null, false));
			}
			catch (Exception ex)
			{
				await page.DisplayAlert("Forgot Password Failed", ex.Message, "Ok");
			}
		}
	}
}
