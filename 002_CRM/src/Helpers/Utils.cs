/*
 * Static helpers for pages: choosing and dialing a phone number, checking GPS, SHA-256 hex
 * hashing, resolving a YouTube link to a direct stream URL, finding the nth weekday of a month and
 * blinking a label's colour. The isDialing flag is the only state kept between calls, and only
 * DialCall uses it. TranslateUrl relies on the private ParseQueryString overloads to read both the
 * video-info response and each stream entry in it: the two-argument overload validates the query
 * and strips a leading '?', and the three-argument one fills the dictionary.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Net.Http;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using CRM.CrossDevice;
using Plugin.Permissions;
using Xamarin.Essentials;
using Xamarin.Forms;
using System.Text.RegularExpressions;
using System.Linq;
using System.Net;

namespace CRM.Helpers
{
    static class Utils
    {
        /// <summary>
        /// Re-entry guard for DialCall: a call made while an earlier call is still awaiting the
        /// permission request returns at once. The finally clears it as soon as the permission step
        /// ends, so it does not cover the action sheet that follows.
        /// </summary>
        static bool isDialing;
        /// <summary>
        /// Show action sheet dialog for selecting the number to call 
        /// </summary>
        /// <param name="Name">Title of the dialog</param>
        /// <param name="Mobile">String containing the numbers seperated by , or / or ; to call</param>
        public static async Task DialCall(Page page, string Name, string Mobile, string Phone)
        {
            if (isDialing) return;

            isDialing = true;
            try
            {
                // A denial and any exception in this step both end the call without dialing; on
                // denial the app settings are also opened so the user can grant the permission.
                if (await Permissions.RequestAsync<Permissions.Phone>() != PermissionStatus.Granted)
                {
                    await page.DisplayAlert("No Permission", "You need to Enable Phone Permission!", "Ok");
                    CrossPermissions.Current.OpenAppSettings();
                    return;
                }
            }
            catch (Exception)
            {
                return;
            }
            finally
            {
                isDialing = false;
            }

            var numbers = new List<string>();   //use a list as we need to pass an array to DisplayActionSheet

            if (Mobile != null)
            {
                // Both strings are split on ',', ';' and '/', then trimmed and de-duplicated
                // across Mobile and Phone in first-seen order: Mobile "111/222" and Phone "222;
                // 333" offer 111, 222 and 333.
                foreach (var n in Mobile.Split(new char[] { ',', ';', '/' }, StringSplitOptions.RemoveEmptyEntries))
                {
                    if (n != null && !numbers.Contains(n.Trim())) numbers.Add(n.Trim());
                }
            }

            if (Phone != null)
            {
                foreach (var n in Phone.Split(new char[] { ',', ';', '/' }, StringSplitOptions.RemoveEmptyEntries))
                {
                    if (n != null && !numbers.Contains(n.Trim())) numbers.Add(n.Trim());
                }
            }

            if (numbers.Count > 0)
            {
                var number = await page.DisplayActionSheet(Name, "Cancel", null, numbers.ToArray());
                // The sheet returns the cancel text, or null when dismissed. When the device
                // cannot place calls, nothing happens and no message is shown.
                if (number == null || number == "Cancel") return;
                if (CrossMessaging.Current.PhoneDialer.CanMakePhoneCall)
                {
                    CrossMessaging.Current.PhoneDialer.MakePhoneCall(number, Name, true);
                }
            }
        }

        /// <summary>
        /// Returns true only when geolocation is both enabled and available. Otherwise it offers
        /// the settings page and returns false whatever the user chooses, so the caller has to
        /// check again later.
        /// </summary>
        public static async Task<bool> CheckGPS(Page page)
        {
            if (!CrossGeolocator.Current.IsGeolocationEnabled || !CrossGeolocator.Current.IsGeolocationAvailable)
            {
                if (await page.DisplayAlert("GPS", "GPS is not enables or Location is not available!\r\n\r\nYou need to Turn on GPS!", "Settings", "Cancel"))
                {
                    await CrossGeolocator.Current.OpenSettingsAsync();
                }
                return false;
            }
            return true;
        }

        /// <summary>
        /// Writes each of the 32 SHA-256 bytes of the UTF-8 text as two lowercase hex digits,
        /// giving 64 characters, so byte 0x0A becomes "0a". Null or empty text gives null.
        /// </summary>
        public static string getHashSha256(string text)
        {
            if (!string.IsNullOrEmpty(text))
            {
                var data = Encoding.UTF8.GetBytes(text);
                byte[] hash = new SHA256Managed().ComputeHash(data);
                string hexHash = "";
                for (int i = 0; i < hash.Length; i++)
                {
                    hexHash += String.Format("{0:x2}", hash[i]);
                }
                return hexHash;
            }
            return null;
        }

        /// <summary>
        /// Matches a watch?v=, youtu.be/ or embed/ link anywhere in the string, ignoring case.
        /// TranslateUrl uses the same pattern.
        /// </summary>
        public static bool IsYouTubeUrl(string Url)
        {
            var regex = new Regex(@"(youtube.com/watch\?v=|youtu.be/|youtube.com/embed/)([^&]*)", RegexOptions.Singleline | RegexOptions.IgnoreCase);
            var m = regex.IsMatch(Url);
            return (m == true);
        }

        /// <summary>
        /// Group 2 of the pattern is the video id up to the first '&amp;', so
        /// "youtu.be/abc&amp;t=5" gives "abc", and text that does not match is sent whole as the
        /// id. The request blocks on .Result. When the stream map or a url entry is missing, the
        /// original Url is returned.
        /// </summary>
        public static string TranslateUrl(string Url)
        {
            var regex = new Regex(@"(youtube.com/watch\?v=|youtu.be/|youtube.com/embed/)([^&]*)", RegexOptions.Singleline | RegexOptions.IgnoreCase);
            var id = Url;
            if (regex.IsMatch(Url))
            {
                var m = regex.Match(Url);
                id = m.Groups[2].Value;
            }
            var url = "http://www.youtube.com/get_video_info?video_id=" + id;

            using (var client = new HttpClient())
            {
                var data = ParseQueryString(client.GetStringAsync(url).Result);
                string map;
                if (!data.TryGetValue("url_encoded_fmt_stream_map", out map)) return Url;
                var meta = WebUtility.HtmlDecode(map);
                // Each comma-separated map entry is itself a query string. Entries are ranked by
                // type (mp4, then 3gpp, flv, webm, anything else last) and then by where their
                // quality sits in a list that puts medium first on phones and high first
                // elsewhere. A quality missing from that list gets index -1 and so sorts ahead of
                // the listed ones.
                var streams = meta //3GPP, MP4 and FLV
                    .Split(',')
                    .Select(ParseQueryString)
                    .OrderBy(s => s["type"].Contains("video/mp4") ? 10 : s["type"].Contains("video/3gpp") ? 20 : s["type"].Contains("video/x-flv") ? 30 : s["type"].Contains("video/webm") ? 40 : int.MaxValue) //prefer MP4 and 3gpp over FLV
                    .ThenBy(s => Device.Idiom == TargetIdiom.Phone ? Array.IndexOf(new[] { "medium", "high", "small" }, s["quality"]) : Array.IndexOf(new[] { "high", "medium", "small" }, s["quality"])); //only available qualities: small/medium/high  /* prefer medium if on phone*/ //prefer higher quality

                var stream = streams.FirstOrDefault();
                if (stream != null && stream.ContainsKey("url")) return stream["url"];
            }
            return Url; //Nothing found
        }

        private static Dictionary<string, string> ParseQueryString(string query)
        {
            return ParseQueryString(query, Encoding.UTF8);
        }

        private static Dictionary<string, string> ParseQueryString(string query, Encoding encoding)
        {
            if (query == null)
                throw new ArgumentNullException("query");
            if (encoding == null)
                throw new ArgumentNullException("encoding");
            if (query.Length == 0 || (query.Length == 1 && query[0] == '?'))
                return new Dictionary<string, string>();
            if (query[0] == '?')
                query = query.Substring(1);

            var result = new Dictionary<string, string>();
            ParseQueryString(query, encoding, result);
            return result;
        }

        /// <summary>
        /// Splits on '&amp;' and then on the first '=' of each pair, URL-decoding both parts. A
        /// pair without '=' gets a null name and is skipped. A repeated name keeps the last
        /// value.
        /// </summary>
        private static void ParseQueryString(string query, Encoding encoding, Dictionary<string, string> result)
        {
            if (query.Length == 0)
            {
                return;
            }

            // The whole query is HTML-decoded first, so "&amp;" separators become '&'. For
            // "a=1&b", the first pass finds '=' at 1 and '&' at 3, stores a = "1" and moves to 4.
            // The second pass finds neither, so "b" gets a null name, the string's end closes its
            // value, namePos becomes -1 and the loop stops.
            string decoded = WebUtility.HtmlDecode(query);
            int decodedLength = decoded.Length;
            int namePos = 0;
            bool first = true;
            while (namePos <= decodedLength)
            {
                int valuePos = -1, valueEnd = -1;
                for (int q = namePos; q < decodedLength; q++)
                {
                    if (valuePos == -1 && decoded[q] == '=')
                    {
                        valuePos = q + 1;
                    }
                    else if (decoded[q] == '&')
                    {
                        valueEnd = q;
                        break;
                    }
                }

                if (first)
                {
                    first = false;
                    if (decoded[namePos] == '?')
                        namePos++;
                }

                string name;
                if (valuePos == -1)
                {
                    name = null;
                    valuePos = namePos;
                }
                else
                {
                    name = WebUtility.UrlDecode(decoded.Substring(namePos, valuePos - namePos - 1));
                }
                if (valueEnd < 0)
                {
                    namePos = -1;
                    valueEnd = decoded.Length;
                }
                else
                {
                    namePos = valueEnd + 1;
                }
                // UrlDecode turns '+' into a space and %XX escapes into characters, so "x=a+b%21"
                // stores "a b!".
                string value = WebUtility.UrlDecode(decoded.Substring(valuePos, valueEnd - valuePos));

                if (name != null) result[name] = value;
                if (namePos == -1)
                    break;
            }
        }

        public static DateTime NthOf(this DateTime CurDate, int Occurrence, DayOfWeek Day)
        {
            // This comparison uses the full date, so a step back into the previous month is
            // caught in January too.
            DateTime mStartDay = new DateTime(CurDate.Year, CurDate.Month, 1);
            // Day minus the 1st's weekday is the offset to that weekday in the 1st's week. If the
            // 1st is a Wednesday and Day is Monday, the offset of -2 lands before the 1st, so
            // Occurrence 2 becomes 3 and adding 14 days reaches the 13th, the second Monday.
            DateTime mFirstWeekDay = ((mStartDay.DayOfWeek == Day) ? mStartDay : mStartDay.AddDays(Day - mStartDay.DayOfWeek));
            if (mFirstWeekDay < mStartDay) { Occurrence++; }
            // Nothing keeps the result inside the month: a fifth occurrence that does not exist
            // falls in the next month.
            return mFirstWeekDay.AddDays(7 * (Occurrence - 1));
        }

        /// <summary>
        /// Cycles a label's text colour, or its background when BkClr is set, using c1 and c2,
        /// until the token is cancelled; with the default token the loop has no exit. Each pass
        /// waits about 1 ms and then derives a triangle-wave ratio from the stopwatch. For a 1000
        /// ms cycle, 250 ms gives |250 - 500| / 500 = 0.5. Any exception ends the loop silently.
        /// </summary>
        async static void SoftBlink(Xamarin.Forms.Label ctrl, Color c1, Color c2, short CycleTime_ms, bool BkClr = false,
                                  CancellationToken token = default(CancellationToken))
        {
            try
            {
                //CycleTime_ms should >= 20
                Stopwatch sw = new Stopwatch();
                sw.Start();
                short halfCycle = (short)(Math.Round((double)(CycleTime_ms * 0.5)));

                while (true)
                {
                    if ((token != default(CancellationToken)) && token.IsCancellationRequested) break;

                    await Task.Delay(1);
                    short angle_i = (short)Math.Abs((sw.ElapsedMilliseconds % CycleTime_ms) - halfCycle);
                    double ratio = (double)angle_i / (double)halfCycle;
                    double r = (short)Math.Round((c2.R - c1.R) * ratio) + c1.R;
                    double g = (short)Math.Round((c2.G - c1.G) * ratio) + c1.G;
                    double b = (short)Math.Round((c2.B - c1.B) * ratio) + c1.B;
                    var clr = Color.FromRgb(r, g, b);
                    if (BkClr)
                        ctrl.BackgroundColor = clr;
                    else
                        ctrl.TextColor = clr;
                }
            }
            catch (Exception)
            {
            }
        }
    }
}
