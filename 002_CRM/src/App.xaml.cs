/*
 * Sets up the shared Xamarin.Forms application: it picks the database path, chooses the first
 * page, wires Firebase push callbacks and routes app links to pages. MovetoUrl does the routing
 * for the constructor, OnAppLinkRequestReceived and opened notifications. It opens CRMApp.db when
 * needed, restores CRMApp.User from the first stored user, then swaps MainPage for a RootPage on
 * the main thread. A false result leaves the constructor to show SplashScreen. Multicast messages
 * are matched against this device's id and decrypted with the per-instance SessionKey through the
 * AES helpers at the end.
 */
using CRM.Pages;
using CRM.Repositories;
using CRM.Services;
using CRM.Services.Database;
using Newtonsoft.Json;
using Plugin.FirebasePushNotification;
using System;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using CRM.CrossDevice;
using System.IO;
using System.Net;
using System.Security.Cryptography;

namespace CRM
{
    public partial class App : Application
    {
        private MulticastUdpClient multicastClient;
        private const int MulticastPort = 8266;

        /// <summary>
        /// MovetoUrl reads only the path of a Uri, so the host part of this base never affects
        /// routing.
        /// </summary>
        public const string AppShortcutUriBase = "applinks://livecommerce.example/";
        private IPAddress MulticastIPaddress = IPAddress.Parse("224.0.1.3");
        /// <summary>
        /// A multicast message is acted on only when its decoded SessionId equals this device id
        /// exactly.
        /// </summary>
        private string SessionId = CrossDeviceInfo.Current.Id;
        /// <summary>
        /// Created fresh for each App instance; its 16 bytes are the AES key for Decrypt_Aes, so
        /// ciphertext made with another instance's key will not decrypt.
        /// </summary>
        private Guid SessionKey = Guid.NewGuid();
        /// <summary>
        /// Applied to the lowercased path: "payment/r/ab12" captures "ab12", and the group takes
        /// everything after the prefix, further slashes included.
        /// </summary>
        private Regex paymentLink = new Regex(@"^payment/r/(.*)", RegexOptions.Compiled | RegexOptions.IgnoreCase);

        public App(string dataString = null)
        {
            InitializeComponent();

            var fileSystem = DependencyService.Resolve<IFileSystem>();
            // Set only once per process, so a later App instance reuses the path already chosen.
            if (CRMApp.dbPath == null)
            {
                CRMApp.dbPath = fileSystem.GetFilePath("Prompt.db");
            }

            try
            {
                Services.Api.ApiCommon.CachedUrl = string.Empty;
                if (string.IsNullOrEmpty(dataString))
                {
                    MainPage = new SplashScreen();
                }
                else
                {
                    // A malformed dataString makes new Uri throw, and the catch below falls back
                    // to SplashScreen; true means a RootPage swap is already queued.
                    if (!MovetoUrl(this, new Uri(dataString)))
                    {
                        MainPage = new SplashScreen();
                    }
                }
            }
            catch (Exception)
            {
                MainPage = new SplashScreen();
            }

            CrossFirebasePushNotification.Current.Subscribe("general");
            // Registration is sent only while a user is signed in; StartNew moves the call off the
            // event thread, and failures are swallowed inside the lambda because the returned task
            // is discarded.
            CrossFirebasePushNotification.Current.OnTokenRefresh += (s, p) =>
            {
                _ = Task.Factory.StartNew(async () =>
                {
                    try
                    {
                        if (!string.IsNullOrEmpty(p.Token) && CRMApp.User != null)
                        {
                            await Services.Api.UserApi.UpdateRegistration(CRMApp.User.Workspace, CRMApp.User.Username, CRMApp.User.Password, CRMApp.User.UserKind, p.Token);
                        }
                    }
                    catch (Exception)
                    {
                    }
                });
            };
            CrossFirebasePushNotification.Current.OnNotificationOpened += (s, p) =>
            {
                try
                {
                    var orderRegex = new Regex(@"Order #", RegexOptions.IgnoreCase);
                    var invoiceRegex = new Regex(@"Invoice #", RegexOptions.IgnoreCase);
                    if (p.Data != null && p.Data.ContainsKey("body"))
                    {
                        var body = p.Data["body"] as string;
                        // A body with both markers queues both navigations, so Invoices, queued
                        // last, is the page left showing.
                        if (body != null && orderRegex.IsMatch(body))
                        {
                            MovetoUrl(Current, new Uri(AppShortcutUriBase + "Orders"));
                        }
                        if (body != null && invoiceRegex.IsMatch(body))
                        {
                            MovetoUrl(Current, new Uri(AppShortcutUriBase + "Invoices"));
                        }
                    }
                }
                catch (Exception)
                {
                }
            };
            CrossFirebasePushNotification.Current.OnNotificationDeleted += (s, p) =>
            {
            };
        }

        /// <summary>
        /// Expects UTF-8 JSON whose SessionId is Base64 of the UTF-8 device id and whose Data is
        /// Base64 AES ciphertext; bad Base64, bad JSON, a null field or a padding failure all end
        /// in the empty catch.
        /// </summary>
        private void OnUdpMessageReceived(object sender, MulticastUdpClient.UdpMessageReceivedEventArgs e)
        {
            try
            {
                var resposeJson = Encoding.UTF8.GetString(e.Buffer);
                var response = JsonConvert.DeserializeObject<MulticastMessage>(resposeJson);
                if (response != null)
                {
                    var sessionId = Encoding.UTF8.GetString(Convert.FromBase64String(response.SessionId));
                    // Protocol and action compare case-insensitively, but the session id must
                    // match exactly.
                    if (response.Protocol.Equals("PayonePOS", StringComparison.OrdinalIgnoreCase) &&
                        response.Action.Equals("I'm", StringComparison.OrdinalIgnoreCase) &&
                        SessionId.Equals(sessionId))
                    {
                        // Passed as the key argument; Decrypt_Aes also builds its IV from these
                        // same bytes.
                        var iv = SessionKey.ToByteArray();
                        var dataJson = Decrypt_Aes(Convert.FromBase64String(response.Data),
                                                   iv);
                        var data = JsonConvert.DeserializeObject<String[]>(dataJson);
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        protected override void OnStart()
        {
        }

        protected override void OnSleep()
        {
        }

        protected override void OnResume()
        {
        }

        protected override void OnAppLinkRequestReceived(Uri uri)
        {
            // Routing runs before the base handler; an unmatched link leaves MainPage unchanged.
            MovetoUrl(this, uri);
            base.OnAppLinkRequestReceived(uri);
        }

        /// <summary>
        /// Returns true once a page swap is queued. It returns false for a null argument, for no
        /// signed-in user or for an unknown path; even then it may have opened the database and
        /// restored the user.
        /// </summary>
        bool MovetoUrl(Application application, Uri uri)
        {
            if (application == null || uri == null)
            {
                return false;
            }

            var url = uri.AbsolutePath.TrimStart('/');
            if (url == null)
            {
                return false;
            }

            var lowerUrl = url.ToLowerInvariant();
            if (CRMApp.db == null)
            {
                // Opened here so routing works even when nothing has opened the database yet.
                CRMApp.db = new DatabaseContext(CRMApp.dbPath);
            }

            if (CRMApp.db != null && CRMApp.User == null)
            {
#pragma warning disable PC001 // API not supported on all platforms
                // Blocks the caller until the stored users load; running GetAsync on the thread
                // pool keeps its continuation off the calling thread while it waits.
                var users = Task.Run(() => CRMApp.db.Users.GetAsync()).Result;
#pragma warning restore PC001 // API not supported on all platforms
                if (users != null && users.Count() > 0)
                {
                    var user = users.FirstOrDefault();
                    // Only the first stored user is considered, and only with a non-empty
                    // password; its credentials are copied into CrossSettings as well.
                    if (user != null && !string.IsNullOrEmpty(user.Password))
                    {
                        CRMApp.User = user;
                        CrossSettings.Current.AddOrUpdateValue("Workspace", user.Workspace);
                        CrossSettings.Current.AddOrUpdateValue("Username", user.Username);
                        CrossSettings.Current.AddOrUpdateValue("Password", user.Password);
                    }
                }
            }

            if (CRMApp.User != null)
            {
                if (paymentLink.IsMatch(lowerUrl))
                {
                    // Taken from lowerUrl, so the id reaches the page in lowercase.
                    string uniqueId = paymentLink.Match(lowerUrl).Groups[1].Value;
                    // Posted to the main thread, so the swap happens after this method has already
                    // returned true.
                    Device.BeginInvokeOnMainThread(() => application.MainPage = new RootPage(new PaymentOutOptionItem { Params = new object[] { uniqueId } }));
                    return true;
                }
                else
                {
                    // Exact match on the whole lowercased path: "Orders" and "ORDERS" route, but a
                    // trailing slash or extra segment falls through to false.
                    switch (lowerUrl)
                    {
                        case "freshorder":
                            Device.BeginInvokeOnMainThread(() => application.MainPage = new RootPage(new FreshOrderOptionItem()));
                            return true;

                        case "orders":
                            Device.BeginInvokeOnMainThread(() => application.MainPage = new RootPage(new OrdersOptionItem()));
                            return true;

                        case "invoices":
                            Device.BeginInvokeOnMainThread(() => application.MainPage = new RootPage(new InvoicesOptionItem()));
                            return true;

                        case "payments":
                            Device.BeginInvokeOnMainThread(() => application.MainPage = new RootPage(new PaymentOptionItem()));
                            return true;

                        case "alvotor":
                            Device.BeginInvokeOnMainThread(() => application.MainPage = new RootPage(new AlvoTorOptionItem ()));
                            return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Encodes plainText as UTF-8 through the StreamWriter. Key must be 16 bytes, because the
        /// IV is a full copy of the key and AES needs a 16-byte IV.
        /// </summary>
        static byte[] Encrypt_Aes(string plainText, byte[] Key)
        {
            // An empty string is rejected just like null.
            if (plainText == null || plainText.Length <= 0)
            {
                throw new ArgumentNullException(nameof(plainText));
            }

            if (Key == null || Key.Length == 0)
            {
                throw new ArgumentNullException(nameof(Key));
            }

            byte[] encrypted;
            var iv = new byte[Key.Length];
            Array.Copy(Key, iv, iv.Length);
            using (Aes aesAlg = Aes.Create())
            {
                aesAlg.Key = Key;
                aesAlg.IV = iv;
                ICryptoTransform encryptor = aesAlg.CreateEncryptor(aesAlg.Key, aesAlg.IV);
                using (MemoryStream msEncrypt = new MemoryStream())
                {
                    using (CryptoStream csEncrypt = new CryptoStream(msEncrypt, encryptor, CryptoStreamMode.Write))
                    {
                        using (StreamWriter swEncrypt = new StreamWriter(csEncrypt))
                        {
                            swEncrypt.Write(plainText);
                        }
                        // Read only after the StreamWriter is disposed, which closes the
                        // CryptoStream and writes the final padded block; reading earlier would
                        // miss it.
                        encrypted = msEncrypt.ToArray();
                    }
                }
            }
            return encrypted;
        }

        /// <summary>
        /// Reverses Encrypt_Aes with the same key-as-IV rule. A wrong key or corrupt data can
        /// surface as a padding CryptographicException while the stream is read.
        /// </summary>
        static string Decrypt_Aes(byte[] cipherText, byte[] Key)
        {
            if (cipherText == null || cipherText.Length == 0)
            {
                throw new ArgumentNullException(nameof(cipherText));
            }

            if (Key == null || Key.Length == 0)
            {
                throw new ArgumentNullException(nameof(Key));
            }

            string plaintext = null;
            var iv = new byte[Key.Length];
            Array.Copy(Key, iv, iv.Length);
            using (Aes aesAlg = Aes.Create())
            {
                aesAlg.Key = Key;
                aesAlg.IV = iv;
                ICryptoTransform encryptor = aesAlg.CreateDecryptor(aesAlg.Key, aesAlg.IV);
                using (MemoryStream msDecrypt = new MemoryStream(cipherText))
                {
                    using (CryptoStream csDecrypt = new CryptoStream(msDecrypt, encryptor, CryptoStreamMode.Read))
                    {
                        using (StreamReader srDecrypt = new StreamReader(csDecrypt))
                        {
                            plaintext = srDecrypt.ReadToEnd();
                        }
                    }
                }

            }
            return plaintext;
        }
    }
}
