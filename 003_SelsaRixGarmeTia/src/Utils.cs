/*
 * Static helpers for a CAD integration client of a web service. They check stored configuration,
 * build messages for a separate file manager process, derive web links and environment settings
 * from the API address, and run sign-in. Sign-in starts in GetApi, which validates the
 * configuration, builds the service object and falls back to CheckConnectionByAuth; that method
 * picks the SSO or password path, and both AuthorizeWithSso and AuthorizeWithMfa try a cached
 * token, then a refresh, then a caller-supplied interactive flow. Tokens live in line-based files
 * written by SaveTokenInTemp and read by GetTokenFromMem and GetCredentialsWithCompanyId, which
 * must agree on the line order. Pipe messages are built by WritePipePayload and read by
 * ReadPipePayload, which share the cache folder and the same version checks, so both ends must
 * reach the same result from those checks.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SelsaRix.ConfigurationStore.Enums;
using SelsaRix.ConfigurationStore.Models;
using SelsaRix.InternalLogger;
using SelsaRix.GarmeTia.Enums;
using SelsaRix.GarmeTia.Models;
using SelsaRix.GarmeTia.Models.BoMStructure;
using SelsaRix.GarmeTia.Models.ContextMapping;
using SelsaRix.GarmeTia.Models.PartNumberDocument;
using SelsaRix.GarmeTia.Models.User;
using SelsaRix.GarmeTia.Properties;
using RestSharp;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Security.Cryptography;
using System.Security.Principal;
using System.Text;
using System.Threading.Tasks;
using System.Web;
using Microsoft.Win32;

namespace SelsaRix.GarmeTia
{
  public static class Utils
  {
    /// <summary>
    /// Serializes reads of the shared files.json in GetContextMapping among threads of this process
    /// only; it does not guard the file against other processes, which is why that stream also
    /// opens with FileShare.ReadWrite.
    /// </summary>
    private static readonly object locker = new object();
    /// <summary>
    /// The limit is in UTF-8 bytes, not characters: a JSON of 4096 bytes stays inline and one of
    /// 4097 bytes goes to a cache file, and non-ASCII text takes two to four bytes per character,
    /// so it crosses the limit sooner.
    /// </summary>
    public const int PipeInlineThresholdBytes = 4096;

    /// <summary>
    /// Counts the user as signed in with either a full password set (API address, login, password)
    /// or an SSO set (login and SSO address); the API address is not checked for SSO, and an empty
    /// string counts as missing.
    /// </summary>
    public static bool IsLoggedIn(ConfigurationModel configuration)
    {
      if (!string.IsNullOrEmpty(configuration.UrlApi) && !string.IsNullOrEmpty(configuration.UserLogin) && !string.IsNullOrEmpty(configuration.UserPassword))
      {
        return true;
      }

      if (!string.IsNullOrEmpty(configuration.UserLogin) && !string.IsNullOrEmpty(configuration.SsoUrl))
      {
        return true;
      }

      return false;
    }

    /// <summary>
    /// Creates the team settings when the lookup under the CAD display name returns null and
    /// updates them otherwise; any exception from the lookup or the write is logged as a warning
    /// and swallowed, so callers cannot tell whether the save happened.
    /// </summary>
    public static void SaveTeamSettings(SelsaRixWebService api, ConfigurationModel configuration)
    {
      try
      {
        string cadDisplayName = configuration.GetCadSystemDisplayName();
        var settings = api.GetTeamSettings<ConfigurationModel>(cadDisplayName);
        if (settings == null)
        {
          api.CreateTeamSettings(cadDisplayName, configuration);
        }
        else
        {
          api.UpdateTeamSettings(cadDisplayName, configuration);
        }
      }
      catch (Exception ex)
      {
        Log.Warn("Utils.OnSaveTeamSettings1(). Failed to save team settings, message: '{0}'", ex.Message);
      }
    }

    /// <summary>
    /// A null catalog list yields an empty result, not every name. The main catalog is matched by
    /// its Value and reported by its Name; with UseCategories set, each mapping row is matched on
    /// element 1 and reported by element 2, so a row whose element 1 is "c7" and element 2 is
    /// "Motors" adds "Motors" when no catalog has Value "c7".
    /// </summary>
    public static List<string> GetInvalidCatalogNames(List<NameValuePair<string>> catalogs, ConfigurationModel config)
    {
      var invalidCatalogNames = new List<string>();

      if (catalogs == null)
      {
        return invalidCatalogNames;
      }

      if (!IsCatalogValid(catalogs, config.SelsaRixCatalog.Value))
        invalidCatalogNames.Add(config.SelsaRixCatalog.Name);

      // The query is lazy, so the mapping rows are evaluated when Any and AddRange enumerate it,
      // once for each.
      var propertyMapping = config.UseCategories
          ? config.PropertyCatalogMapping?.Where(c => !IsCatalogValid(catalogs, c[1]))?.Select(s => s[2])
          : Enumerable.Empty<string>();

      if (propertyMapping != null && propertyMapping.Any())
        invalidCatalogNames.AddRange(propertyMapping);

      return invalidCatalogNames;
    }

    /// <summary>
    /// string.Equals compares ordinally and case-sensitively, so "C7" does not match "c7"; a null
    /// list is never valid.
    /// </summary>
    public static bool IsCatalogValid(List<NameValuePair<string>> catalogs, string catalogId)
    {
      if (catalogs == null)
      {
        return false;
      }

      return catalogs.Any(c => string.Equals(c.Value, catalogId));
    }

    /// <summary>
    /// Starts the program at wmLocation through the shell with the message as its whole argument
    /// string and returns what Process.Start reports. Disposing the Process object only releases
    /// the handle; the started program keeps running.
    /// </summary>
    public static bool SendMessageToWm(string wmLocation, string message)
    {
      var psi = new ProcessStartInfo(wmLocation, message)
      {
        UseShellExecute = true,
      };

      using (var view = new Process() { StartInfo = psi })
        return view.Start();
    }

    /// <summary>
    /// Carries only the ignore-files and detach flags from the configuration; every other field
    /// keeps its default.
    /// </summary>
    public static IntegrationsHelper GetIgnoreFilesMessage(ConfigurationModel config)
    {
      return new IntegrationsHelper
      {
        IgnoreFiles = config.IgnoreFilesNotInDesign,
        DetachMode = config.RunWorkspaceManagerSeparately,
      };
    }

    public static IntegrationsHelper GetDetachWMMessage(bool detach)
    {
      return new IntegrationsHelper
      {
        DetachMode = detach
      };
    }

    /// <summary>
    /// Tolerates a null configuration: every user field becomes null and IsSsoMode and IgnoreFiles
    /// become false. The login is lowercased, CompanyId carries the whole SSO address as stored,
    /// and a null file list becomes an empty one so the receiver always gets a list.
    /// </summary>
    public static IntegrationsHelper GetWMAuthMessage(ConfigurationModel config, List<string> files = null)
    {
      return new IntegrationsHelper
      {
        User = new UserAccount
        {
          ApiDomain = config?.UrlApi,
          Username = config?.UserLogin?.ToLower(),
          Password = config?.UserPassword,
          IsSsoMode = config?.SSOSignIn ?? false,
          CompanyId = config?.SsoUrl,
        },
        RelevantFiles = files ?? new List<string>(),
        IgnoreFiles = config?.IgnoreFilesNotInDesign ?? false
      };
    }

    public static IntegrationsHelper GetFilesUpdateMessage(List<string> fileNames)
    {
      return new IntegrationsHelper
      {
        RelevantFiles = fileNames
      };
    }

    /// <summary>
    /// Builds an automatic, unique part number setup with a fixed pattern: the given prefix, "-"
    /// separator, sequence from 1000 to 9999 in steps of 1 and an empty suffix, all held as
    /// strings.
    /// </summary>
    public static PartNumberSetup GetPartNumberSetup(string prefix, string catalogName)
    {
      var pnPattern = new PartNumberPattern
      {
        Prefix = prefix,
        Separator = "-",
        SeqEnd = "9999",
        SeqStart = "1000",
        SeqStep = "1",
        Suffix = string.Empty
      };

      var pnSetup = new PartNumberSetup
      {
        AutoPartNumbers = true,
        Name = catalogName,
        PartNumberPattern = pnPattern,
        UniquePartNumbers = true
      };
      return pnSetup;
    }

    /// <summary>
    /// Same setup flags as the overload above, with the caller's pattern object kept by reference.
    /// </summary>
    public static PartNumberSetup GetPartNumberSetup(string catalogName, PartNumberPattern pnPattern)
    {
      var pnSetup = new PartNumberSetup
      {
        AutoPartNumbers = true,
        Name = catalogName,
        PartNumberPattern = pnPattern,
        UniquePartNumbers = true
      };
      return pnSetup;
    }

    /// <summary>
    /// A profile without a permission code counts as allowed; "no_access" or a failure to fetch
    /// the profile returns false.
    /// </summary>
    public static bool CheckIfAccessAllowed(SelsaRixWebService api)
    {
      try
      {
        var profile = api.GetUserProfileInfo();

        // A null profile also yields a null code and so counts as allowed.
        var permissionCode = profile?.PermissionCode;
        if (permissionCode == null)
          return true;

        // The comparison is ordinal and case-sensitive, so "W" or any other code returns false.
        return string.Equals(permissionCode, "w") ||
               string.Equals(permissionCode, "r") ||
               string.Equals(permissionCode, "v");
      }
      catch (Exception)
      {
        Log.Info("Utils.CheckIfAccessAllowed(). Failed to get user profile info");
      }
      return false;
    }

    /// <summary>
    /// Only the code "w", or no code at all, allows export; "r" and "v" do not, and a failure to
    /// fetch the profile returns false.
    /// </summary>
    public static bool CheckIfUserCanExportData(SelsaRixWebService api)
    {
      try
      {
        var profile = api.GetUserProfileInfo();
        var permissionCode = profile?.PermissionCode;

        if (permissionCode == null)
          return true;

        return string.Equals(permissionCode, "w");
      }
      catch (Exception)
      {
        Log.Info("Utils.CheckIfUserCanExportData(). Failed to get user profile info");
      }
      return false;
    }

    /// <summary>
    /// True only when the first license equals DESIGN_TEAM_LICENSE, ignoring case, and it is the
    /// single license; that license plus any other, or a fetch failure, returns false.
    /// </summary>
    public static bool CheckIfTrialAccount(SelsaRixWebService api)
    {
      try
      {
        var profile = api.GetUserProfileInfo();
        var license = profile?.Licenses?.FirstOrDefault();

        if (!string.IsNullOrEmpty(license) &&
            license.Equals("DESIGN_TEAM_LICENSE", StringComparison.InvariantCultureIgnoreCase) &&
            profile != null)
        {
          if (profile.Licenses?.Count == 1)
            return true;
        }
      }
      catch (Exception)
      {
        Log.Info("Utils.CheckIfTrialAccount(). Failed to get user profile info");
      }

      return false;
    }

    /// <summary>
    /// MainWindowHandle is IntPtr.Zero when the current process has no main window.
    /// </summary>
    public static IntPtr GetCurrentProcessWindowHandle()
    {
      return Process.GetCurrentProcess().MainWindowHandle;
    }

    /// <summary>
    /// Reads the assembly version, not the file version, of the assembly holding this code;
    /// GetPluginInfo reports it.
    /// </summary>
    public static string GetExtractorVersion()
    {
      return Assembly.GetExecutingAssembly().GetName().Version.ToString();
    }

    /// <summary>
    /// Only PartList gets a suffix: "Bracket" with PartList gives "Bracket-Parts", and any other
    /// type returns the name unchanged.
    /// </summary>
    public static string PrepareBOMDocumentName(string solidDocName, EBOMType bomType)
    {
      string suffix;

      if (bomType == EBOMType.PartList)
      {
        suffix = "-Parts";
      }
      else
      {
        suffix = string.Empty;
      }

      return string.Format("{0}{1}", solidDocName, suffix);
    }

    /// <summary>
    /// With isMultiLevel false the query string is empty, so the link ends in a bare "?": appUrl
    /// "A" and id "42" give "A/spreadsheet/bom/42?", and with true
    /// "A/spreadsheet/bom/42?viewMode=multiple".
    /// </summary>
    public static string PrepareBOMDocumentLink(string appUrl, string bomId, bool isMultiLevel = false)
    {
      string queryString = isMultiLevel ? "viewMode=multiple" : string.Empty;
      return string.Format("{0}/spreadsheet/bom/{1}?{2}", appUrl, bomId, queryString);
    }

    /// <summary>
    /// ItemCollection and Inventory use the inventory route and every other type the bom route;
    /// only CommonBoM gets viewMode=multiple. Example: Inventory with id "7" gives appUrl followed
    /// by "/spreadsheet/inventory/7?viewMode=single".
    /// </summary>
    public static string PrepareBOMDocumentLink(string appUrl, string bomId, EBOMType bomType)
    {
      return new StringBuilder(appUrl).Append("/spreadsheet")
        .Append(((EBOMType.ItemCollection == bomType) || (EBOMType.Inventory == bomType)) ? "/inventory/" : "/bom/")
        .Append(bomId).Append("?viewMode=").Append((EBOMType.CommonBoM == bomType) ? "multiple" : "single")
        .ToString();
    }

    /// <summary>
    /// Finds the enum field by the value's name and returns its first Description attribute, else
    /// the name itself; the environment lookups below depend on these descriptions being substrings
    /// of the API address.
    /// </summary>
    public static string GetEnumDescription(Enum enumValue)
    {
      DescriptionAttribute[] attributes = (DescriptionAttribute[])enumValue.GetType().GetField(enumValue.ToString())
              .GetCustomAttributes(typeof(DescriptionAttribute), false);
      if ((attributes != null) && (attributes.Length > 0))
      {
        return attributes[0].Description;
      }
      else
      {
        return enumValue.ToString();
      }
    }

    /// <summary>
    /// Only enum types pass the BaseType check. Each value is unboxed as an int and parsed back
    /// from its number, so the enum's values must unbox as int.
    /// </summary>
    public static IEnumerable<T> EnumToList<T>()
    {
      Type t = typeof(T);

      if (t.BaseType != typeof(Enum))
        throw new ArgumentException("T must be of type System.Enum");

      Array arr = Enum.GetValues(t);
      var lstRet = new List<T>(arr.Length);

      foreach (int item in arr)
      {
        lstRet.Add((T)Enum.Parse(t, item.ToString()));
      }
      return lstRet;
    }

    /// <summary>
    /// An empty or null address returns an empty string. Otherwise the first EApiEnvironment, in
    /// declaration order, whose description occurs in the address is taken, defaulting to
    /// Development, then cast by number to EAppEnvironment, whose description is returned; the two
    /// enums must share the numeric value of each environment.
    /// </summary>
    public static string GetAppUrlByApiUrl(this string apiUrl)
    {
      if (string.IsNullOrEmpty(apiUrl))
        return string.Empty;

      var lstOfEnums = EnumToList<EApiEnvironment>();

      if (lstOfEnums == null)
        return string.Empty;

      EApiEnvironment environment = EApiEnvironment.Development;
      foreach (EApiEnvironment enumItem in lstOfEnums)
      {
        var desctiption = GetEnumDescription(enumItem);
        if (apiUrl.Contains(desctiption))
        {
          environment = enumItem;
          break;
        }
      }

      return GetEnumDescription((EAppEnvironment)environment);
    }

    /// <summary>
    /// Same lookup as GetAppUrlByApiUrl, but the result is cast by number into EMfaAppEnviroment,
    /// so that enum must line up with EApiEnvironment the same way.
    /// </summary>
    public static string GetApiUrlByApiUrl(string apiUrl)
    {
      if (string.IsNullOrEmpty(apiUrl))
        return string.Empty;

      var lstOfEnums = EnumToList<EApiEnvironment>();

      if (lstOfEnums == null)
        return string.Empty;

      EApiEnvironment environment = EApiEnvironment.Development;
      foreach (EApiEnvironment enumItem in lstOfEnums)
      {
        var desctiption = GetEnumDescription(enumItem);
        if (apiUrl.Contains(desctiption))
        {
          environment = enumItem;
          break;
        }
      }

      return GetEnumDescription((EMfaAppEnviroment)environment);
    }

    /// <summary>
    /// Production yields 20001 and every other environment 2000; an address matching no description
    /// falls to Development and so to 2000.
    /// </summary>
    public static int GetInventoryMaxItemsCount(string apiUrl)
    {
      var environment = GetApiEnvironment(apiUrl);
      switch (environment)
      {
        case EApiEnvironment.Development:
          return 2000;
        case EApiEnvironment.Stage:
          return 2000;
        case EApiEnvironment.Production:
          return 20001;
        default:
          return 2000;
      }
    }

    /// <summary>
    /// Substring matching means the first declared environment whose description appears anywhere
    /// in the address wins; if one description contains another, the longer one must be declared
    /// first, or addresses holding it match the shorter one.
    /// </summary>
    public static EApiEnvironment GetApiEnvironment(string apiUrl)
    {
      if (string.IsNullOrEmpty(apiUrl))
        return EApiEnvironment.Development;

      var lstOfEnums = EnumToList<EApiEnvironment>();

      if (lstOfEnums == null)
        return EApiEnvironment.Development;

      EApiEnvironment environment = EApiEnvironment.Development;
      foreach (EApiEnvironment enumItem in lstOfEnums)
      {
        var desctiption = GetEnumDescription(enumItem);
        if (apiUrl.Contains(desctiption))
        {
          environment = enumItem;
          break;
        }
      }

      return environment;
    }

    public static string ConvertDateTimeToISO8601String(long ticks)
    {
      // new DateTime(ticks) has Unspecified kind, which ToUniversalTime in the overload below
      // treats as local time.
      var time = new DateTime(ticks);
      return ConvertDateTimeToISO8601String(time);
    }

    public static string ConvertDateTimeToISO8601String(DateTime dateTime)
    {
      // The value is UTC after conversion, so "K" writes "Z"; fractional seconds are dropped, and
      // a round trip through ConvertISO8601StringToDateTime loses them.
      return dateTime.ToUniversalTime().ToString("yyyy-MM-ddTHH:mm:ssK", CultureInfo.InvariantCulture);
    }

    /// <summary>
    /// Accepts only the exact pattern written by ConvertDateTimeToISO8601String, so strings with
    /// fractional seconds fail. Empty or unparsable input is logged and returns DateTime.MinValue,
    /// which the token readers test as their failure marker. A "Z" suffix gives a value converted
    /// to local time.
    /// </summary>
    public static DateTime ConvertISO8601StringToDateTime(string dateTime)
    {
      if (string.IsNullOrEmpty(dateTime))
      {
        Log.Error("Utils.ConvertISO8601StringToDateTime(). dateTime is empty.");
        return DateTime.MinValue;
      }

      try
      {
        var date = DateTime.ParseExact(
           dateTime, "yyyy-MM-ddTHH:mm:ssK",
           CultureInfo.InvariantCulture, DateTimeStyles.AssumeLocal);

        return date;
      }
      catch (Exception ex)
      {
        Log.Error(string.Format("Utils.ConvertISO8601StringToDateTime(). Failed to convert dateTime {0} into ISO8601 with message {1}. Culture {2}", dateTime, ex.Message, CultureInfo.CurrentCulture));
      }

      return DateTime.MinValue;
    }

    /// <summary>
    /// Uri.EscapeDataString percent-encodes reserved characters such as "/", "?" and "&amp;", so
    /// the result fits a single path segment or query value; UrlDecode reverses it.
    /// </summary>
    public static string UrlEncode(this string param)
    {
      return Uri.EscapeDataString(param);
    }

    public static string UrlDecode(this string param)
    {
      return Uri.UnescapeDataString(param);
    }

    /// <summary>
    /// Null and empty both give an empty string; the text is encoded as UTF-8 before Base64, and
    /// Base64Decode reverses both steps.
    /// </summary>
    public static string Base64Encode(this string inputString)
    {
      if (string.IsNullOrEmpty(inputString))
        return string.Empty;

      var access_token_bytes = UTF8Encoding.UTF8.GetBytes(inputString);
      return Convert.ToBase64String(access_token_bytes);
    }

    /// <summary>
    /// Only null and empty input are handled here; invalid Base64 throws FormatException to the
    /// caller, which ReadPipePayload catches.
    /// </summary>
    public static string Base64Decode(this string inputString)
    {
      if (string.IsNullOrEmpty(inputString))
        return string.Empty;

      var access_token_bytes = Convert.FromBase64String(inputString);
      return UTF8Encoding.UTF8.GetString(access_token_bytes);
    }

    /// <summary>
    /// Every deserialization error, including null input, is swallowed and returns default(T), so a
    /// null result can mean a JSON "null" or a failure.
    /// </summary>
    public static T DeserializeJSON<T>(this string inputString)
    {
      try
      {
        return JsonConvert.DeserializeObject<T>(inputString);
      }
      catch (Exception)
      {
        return default(T);
      }
    }

    /// <summary>
    /// Removes "password" and "selsaRixPassword" from the top level, or from the "configuration"
    /// object when neither is at the top level. Input that is not a JSON object throws from
    /// JObject.Parse.
    /// </summary>
    public static string RemovePassword(this string body)
    {
      // JObject.Parse throws for text that is not a JSON object; which branch runs depends on
      // whether either password name is a top-level property.
      var responseJson = JObject.Parse(body);
      var passwordProperties = new List<string> { "password", "selsaRixPassword" };

      if (responseJson is JObject jObject && jObject.Properties().Any(property => passwordProperties.Contains(property.Name)))
      {
        passwordProperties.ForEach(passwordProperty =>
        {
          // Property returns null for an absent name, so the cast and Remove throw and the empty
          // catch skips that name; both names are tried even when only one exists.
          try { ((JToken)jObject.Property(passwordProperty)).Remove(); } catch { }
        });

        // Re-serialization uses default settings, so the formatting of the output can differ from
        // the input beyond the removed properties.
        body = jObject.ToJSON();
      }
      else if (responseJson is IDictionary<string, object> dict && passwordProperties.Any(passwordProperty => dict.ContainsKey(passwordProperty)))
      {
        passwordProperties.ForEach(passwordProperty =>
        {
          try { dict.Remove(passwordProperty); } catch { }
        });

        body = dict.ToJSON();
      }
      else if (responseJson is JObject responseDict && responseDict["configuration"] is JObject configObject)
      {
        passwordProperties.ForEach(passwordProperty =>
        {
          // JObject.Remove returns false for an absent name rather than throwing; the body is
          // re-serialized after each name, and when "configuration" is not an object the original
          // text comes back unchanged.
          try { configObject.Remove(passwordProperty); } catch { }
          
          body = responseDict.ToJSON();
        });
      }

      return body;
    }

    public static string ToJSON1(this object value)
    {
      // NullValueHandling.Include writes null properties out explicitly instead of omitting them.
      return JsonConvert.SerializeObject(value, new JsonSerializerSettings
      {
        NullValueHandling = NullValueHandling.Include
      });
    }

    public static string ToJSON(this object value)
    {
      // Uses default Json.NET settings; the monitor messages and RemovePassword output go through
      // it.
      return JsonConvert.SerializeObject(value);
    }

    public static bool CheckHTTPURL(string url)
    {
      // Relative strings fail TryCreate as absolute, and the scheme check is exact, so an https
      // address returns false here and true in CheckHTTPSURL.
      return Uri.TryCreate(url, UriKind.Absolute, out var uri) && uri.Scheme == Uri.UriSchemeHttp;
    }

    public static bool CheckHTTPSURL(string url)
    {
      return Uri.TryCreate(url, UriKind.Absolute, out var uri) && uri.Scheme == Uri.UriSchemeHttps;
    }

    public static string GetExecutingFolder()
    {
      return Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
    }

    public static string GetProductDataFolder(string productName)
    {
      // Builds the roaming path with literal backslashes: product "X" yields the roaming folder
      // plus "\SelsaRix\X". GetLogFolder appends "\Logs"; neither method creates the folder.
      return string.Format("{0}\\SelsaRix\\{1}", Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), productName);
    }

    public static string GetLogFolder(string productName)
    {
      return string.Format("{0}\\Logs", GetProductDataFolder(productName));
    }

    /// <summary>
    /// Looks for the monitor under the Program Files folder that matches the process's bitness,
    /// silently does nothing when the file is absent, and starts it through the shell. Disposing
    /// the Process object leaves the monitor running.
    /// </summary>
    public static void RunMonitor(string arguments = null)
    {
      using (var monitor = new Process())
      {
        var monitorLocation = Path.Combine(
          Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles), "SelsaRix", "BackgroundUploader"),
          "SelsaRix Monitor.exe"
        );
        if (File.Exists(monitorLocation))
        {
          monitor.StartInfo = new ProcessStartInfo(monitorLocation, arguments)
          {
            UseShellExecute = true,
          };
          monitor.Start();
        }
      }
    }

    public static void RunMonitorBalloonTip(string message, string url = null)
    {
      // Base64 keeps the quotes and spaces of the JSON (message, url, showUrl true) out of the
      // command-line argument that follows the "showBalloonTip:" prefix.
      var jsonMessage = new { message, url, showUrl = true }.ToJSON();
      var base64Message = jsonMessage.Base64Encode();

      RunMonitor("showBalloonTip:" + base64Message);
    }

    public static void RunMonitorFileUploadStatus()
    {
      // Sends showWindow true under the same "showBalloonTip:" prefix as RunMonitorBalloonTip.
      var jsonMessage = new { showWindow = true }.ToJSON();
      var base64Message = jsonMessage.Base64Encode();

      RunMonitor("showBalloonTip:" + base64Message);
    }

    public static void GoToUrl(string url)
    {
      using (var view = new Process())
      {
        // Shell execution hands the address to whichever program the system associates with it; if
        // none is associated, Start throws to the caller.
        view.StartInfo = new ProcessStartInfo(url)
        {
          UseShellExecute = true,
        };
        view.Start();
      }
    }

    /// <summary>
    /// Writes the token file named by the Base64 of the login under roaming "SelsaRix\tokens", or
    /// under the roaming folder from GetPathToAppDataFolder when running as SYSTEM. Missing folders
    /// and the file are created first, because FileMode.Truncate below requires an existing file.
    /// Errors are logged and swallowed.
    /// </summary>
    public static void SaveTokenInTemp(string login, string accessToken, DateTime expiresAt, string refreshToken = null, string companyId = null)
    {
      if (string.IsNullOrEmpty(login) && string.IsNullOrEmpty(accessToken))
      {
        Log.Error("Utils.SaveTokenFromMem(). Failure to save token in memory, because login or accessToken is empty.");
        return;
      }

      try
      {
        var loginName = login.Base64Encode();
        var tempPath = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
        if (WindowsIdentity.GetCurrent().IsSystem)
        {
          tempPath = GetPathToAppDataFolder();
        }

        var temp = Path.Combine(tempPath, "SelsaRix", "tokens", loginName);
        if (!string.IsNullOrEmpty(temp))
        {
          Log.Info("Utils.SaveTokenInTemp(). Generated token full file name '{0}'", temp);
        }

        var expDate = ConvertDateTimeToISO8601String(expiresAt);
        if (string.IsNullOrEmpty(expDate))
        {
          Log.Error("Utils.SaveTokenFromMem(). Failed to convert date time to ISO8601");
        }

        if (!Directory.Exists(Path.Combine(tempPath, "SelsaRix")))
        {
          var directoryPath = Path.Combine(tempPath, "SelsaRix");
          Log.Warn("Utils.SaveTokenFromMem(). Directory does not exist, attempting to create directory " + directoryPath);
          Directory.CreateDirectory(directoryPath);
        }

        if (!Directory.Exists(Path.Combine(tempPath, "SelsaRix", "tokens")))
        {
          var directoryPath = Path.Combine(tempPath, "SelsaRix", "tokens");
          Log.Warn("Utils.SaveTokenFromMem(). Directory does not exist, attempting to create directory " + directoryPath);
          Directory.CreateDirectory(directoryPath);
        }

        if (!File.Exists(temp))
        {
          Log.Error("Utils.SaveTokenFromMem(). Files " + temp + " does not exist, attempting to create.");
          File.Create(temp).Close();
        }

        // When no company id is passed, the one stored in the existing file is read before
        // truncation, so a later save without it keeps the earlier id; a just-created empty file
        // reads as all null lines and companyId stays null.
        if (string.IsNullOrEmpty(companyId))
        {
          var tokenData = GetCredentialsWithCompanyId(temp);
          if (!string.IsNullOrEmpty(tokenData.Item4))
            companyId = tokenData.Item4;
        }

        // Truncate empties the file before writing, so a shorter new token leaves no bytes of the
        // old one behind.
        using (var stream = new FileStream(temp, FileMode.Truncate, FileAccess.Write, FileShare.Write))
        using (var writer = new StreamWriter(stream))
        {
          // The file layout is: access token, expiry, then the refresh token and company id, each
          // only if present. If there is no refresh token but a company id, the third line is left
          // empty so the company id stays on the fourth line.
          writer.Write(accessToken + "\n" + expDate + (!string.IsNullOrEmpty(refreshToken) || !string.IsNullOrEmpty(companyId) ? "\n" + refreshToken : string.Empty) + (!string.IsNullOrEmpty(companyId) ? "\n" + companyId : string.Empty));
        }
      }
      catch (Exception ex)
      {
        Log.Error(ex, "Utils. SaveTokenInTemp. " + ex.Message);
      }
    }

    /// <summary>
    /// Tries the file named after the login first; failing that and given a company id, it scans
    /// every token file and returns the first, in GetFiles order, whose fourth line equals the id.
    /// A null login makes an empty file name, so the path is the tokens folder itself, File.Exists
    /// is false and the scan runs. Returns null when nothing matches or on any error, including a
    /// missing tokens folder.
    /// </summary>
    public static Tuple<string, DateTime, string> GetTokenFromMem(string login, string companyId = null)
    {
      if (string.IsNullOrEmpty(login) && string.IsNullOrEmpty(companyId))
      {
        return null;
      }

      try
      {
        var loginName = login.Base64Encode();
        var tempPath = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
        if (WindowsIdentity.GetCurrent().IsSystem)
        {
          tempPath = GetPathToAppDataFolder();
        }

        var directoryName = Path.Combine(tempPath, "SelsaRix", "tokens");
        var temp = Path.Combine(directoryName, loginName);
        if (File.Exists(temp))
        {
          string accessToken;
          DateTime expiresAt;
          string refreshToken;
          using (var stream = new FileStream(temp, FileMode.Open, FileAccess.Read, FileShare.Read))
          using (var reader = new StreamReader(stream))
          {
            // Only three lines are read here; the company id on the fourth line is left unread.
            accessToken = reader.ReadLine();
            expiresAt = Utils.ConvertISO8601StringToDateTime(reader.ReadLine());
            refreshToken = reader.ReadLine();
          }

          if (string.IsNullOrEmpty(accessToken))
          {
            Log.Error("Utils.GetTokenFromMem(). Failed to retrieve access token");
          }

          if (expiresAt.Equals(DateTime.MinValue))
          {
            Log.Error("Utils.GetTokenFromMem(). Failed to retrieve token creation date.");
          }

          // The tuple is returned even when the token is empty or the expiry is DateTime.MinValue;
          // callers must check both.
          return new Tuple<string, DateTime, string>(accessToken, expiresAt, refreshToken);
        }
        else if (!string.IsNullOrEmpty(companyId))
        {
          var directoryInfo = new DirectoryInfo(directoryName);
          var files = directoryInfo.GetFiles();

          foreach (var currentToken in files)
          {
            var tokenData = GetCredentialsWithCompanyId(currentToken.FullName);

            if (tokenData.Item4 != companyId)
              continue;

            var accessToken = tokenData.Item1;
            var expiresAt = tokenData.Item2;
            var refreshToken = tokenData.Item3;

            if (string.IsNullOrEmpty(accessToken))
            {
              Log.Error("Utils.GetTokenFromMem(). Failed to retrieve access token");
            }

            if (expiresAt.Equals(DateTime.MinValue))
            {
              Log.Error("Utils.GetTokenFromMem(). Failed to retrieve token creation date.");
            }

            return new Tuple<string, DateTime, string>(accessToken, expiresAt, refreshToken);
          }
        }

        Log.Error("Utils.GetTokenFromMem(). File " + temp + " does not exist.");
        return null;
      }
      catch (Exception ex)
      {
        Log.Error(ex, "Utils. GetTokenFromMem. " + ex.Message);
        return null;
      }
    }

    /// <summary>
    /// Takes the second dot-separated segment, as in a JWT payload, pads it to a multiple of four
    /// and maps the URL-safe alphabet back to standard Base64: a 10-character segment gets "==" (10
    /// % 4 = 2, "====".Substring(2)), an 11-character one gets "=".
    /// </summary>
    public static string GetJsonFromToken(string tokenValue)
    {
      string[] tokenChunks = tokenValue.Split(new char[] { '.' });
      string tokenJSON = tokenChunks[1];
      string tokenFirstBitJSON = tokenJSON.Length % 4 == 0 ? tokenJSON : tokenJSON + "====".Substring(tokenJSON.Length % 4);
      string tokenBytes = tokenFirstBitJSON.Replace("_", "/").Replace("-", "+");
      string token = UTF8Encoding.UTF8.GetString(Convert.FromBase64String(tokenBytes));
      return token;
    }

    /// <summary>
    /// Prefers the "email" claim and falls back to "sub" when email is missing, empty or
    /// whitespace; returns null when both are absent, and throws for text that is not a JSON
    /// object.
    /// </summary>
    public static string GetTokenUsername(string jsonToken)
    {
      var o = JObject.Parse(jsonToken);
      var email = o["email"]?.ToString();
      var tokenuUsername = o["sub"]?.ToString();

      if (string.IsNullOrWhiteSpace(email))
      {
        return tokenuUsername;
      }

      return email;
    }

    /// <summary>
    /// Opens the 64-bit registry view of HKLM, so a 32-bit process reads the same key. A missing
    /// key gives a null subkey and a missing or non-int value fails the cast; both end in the catch
    /// and return -1.
    /// </summary>
    public static int TryReadPortFromRegistry()
    {
      const string keyPath = @"SOFTWARE\SelsaRix\SelsaRixWindowsService";
      try
      {
        using (var key = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64))
        using (var subKey = key.OpenSubKey(keyPath, false))
        {
          var port = (int)subKey.GetValue("SelsaRix_Port");
          return port;
        }
      }
      catch (Exception e)
      {
        Log.Warn("Utils.TryReadPortFromRegistry(). Failed to read port from registry, message '{0}'", e.Message);
      }

      return -1;
    }

    /// <summary>
    /// Returns null both for a missing file and for a read failure, so callers cannot tell the two
    /// apart.
    /// </summary>
    public static string TryReadFile(string fullFileName)
    {
      try
      {
        if (File.Exists(fullFileName))
        {
          return File.ReadAllText(fullFileName);
        }
      }
      catch (Exception e)
      {
        Log.Error("Utils.TryReadFile(). Failed to read file '{0}' with error '{1}'", fullFileName, e.Message);
      }

      return null;
    }

    /// <summary>
    /// A missing file throws in GetVersionInfo, and a null or malformed FileVersion throws in the
    /// Version constructor; each yields null, which the outdated-approach checks treat as not
    /// outdated.
    /// </summary>
    public static Version TryGetFileVersion(string fullFileName)
    {
      if (string.IsNullOrEmpty(fullFileName))
        return null;

      try
      {
        var version = FileVersionInfo.GetVersionInfo(fullFileName).FileVersion;
        return new Version(version);
      }
      catch (Exception e)
      {
        Log.Warn("Utils.TryGetFileVersion(). Failed to get file version for: '{0}'", e.Message);
      }

      return null;
    }

    /// <summary>
    /// Kills only the first process with that name and returns true once Kill returns, even if more
    /// instances stay running; no match returns false.
    /// </summary>
    public static bool TryKillProcess(string name)
    {
      try
      {
        var process = Process.GetProcessesByName(name);
        if (process.Length > 0)
        {
          process.FirstOrDefault()?.Kill();
          return true;
        }
      }
      catch (Exception e)
      {
        Log.Error("Utils.TryKillProcess(). Failed to kill process, message '{0}'", e.Message);
      }

      return false;
    }

    /// <summary>
    /// Divides by 1024³ = 1073741824 in decimal arithmetic, so 2147483648 bytes give exactly 2.
    /// </summary>
    public static decimal BytesToGigabytes(decimal bytes)
    {
      return bytes / (1024 * 1024 * (decimal)1024);
    }

    /// <summary>
    /// Removes every backslash from the root: "C:\Data\file" has root "C:\" and returns "C:".
    /// </summary>
    public static string GetPathRoot(string path)
    {
      return Path.GetPathRoot(path).Replace("\\", "");
    }

    /// <summary>
    /// StringBuilder.Replace swaps every "://api" for "://bom", so a host starting with "api" gets
    /// the matching "bom" host; the parameters are then appended as given, and callers must supply
    /// "?" and "&amp;" themselves.
    /// </summary>
    public static string GetSelsaRixUrl(string url, params string[] querry)
    {
      var result = new StringBuilder(url);
      result.Replace("://api", "://bom");

      foreach (var par in querry)
      {
        result.Append(par);
      }

      return result.ToString();
    }

    /// <summary>
    /// Looks up one item in the "references" map of the CommonApplicationData
    /// "SelsaRix\&lt;objectId&gt;.json" file and returns an empty string when the file or key is
    /// missing. Unlike LoadMappingReferences it has no catch, so unreadable files or malformed JSON
    /// throw to the caller.
    /// </summary>
    public static string GetMappingValue(string objectId, string itemId)
    {
      var communalDocumentsFullPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "SelsaRix\\" + objectId + ".json");
      if (!File.Exists(communalDocumentsFullPath))
      {
        return string.Empty;
      }

      string json;
      using (FileStream stream = new FileStream(communalDocumentsFullPath, FileMode.Open, FileAccess.Read, FileShare.Read))
      using (StreamReader reader = new StreamReader(stream))
      {
        json = reader.ReadToEnd();
      }

      var referencesValue = string.Empty;
      var contextEntries = JObject.Parse(json)["references"].ToObject<Dictionary<string, string>>();
      if (!contextEntries.TryGetValue(itemId, out referencesValue))
      {
        return string.Empty;
      }

      return referencesValue;
    }

    /// <summary>
    /// Reads the same per-document file as GetMappingValue but returns the whole map, or null for a
    /// missing file, a missing "references" key or any error.
    /// </summary>
    public static Dictionary<string, string> LoadMappingReferences(string bomDocumentId)
    {
      try
      {
        var communalDocumentsFullPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "SelsaRix\\" + bomDocumentId + ".json");

        if (!File.Exists(communalDocumentsFullPath))
        {
          return null;
        }

        string json;
        using (FileStream stream = new FileStream(communalDocumentsFullPath, FileMode.Open, FileAccess.Read, FileShare.Read))
        using (StreamReader reader = new StreamReader(stream))
        {
          json = reader.ReadToEnd();
        }

        return JObject.Parse(json)["references"]?.ToObject<Dictionary<string, string>>();
      }
      catch (Exception ex)
      {
        Log.Warn("Utils. LoadMappingReferences. " + ex.Message);
        return null;
      }
    }

    /// <summary>
    /// Reads the shared CommonApplicationData "SelsaRix\files.json"; a missing, empty or unparsable
    /// file gives null.
    /// </summary>
    public static ContextMappingModel GetContextMapping()
    {
      var communalDocumentsFullPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "SelsaRix\\files.json");

      if (!File.Exists(communalDocumentsFullPath))
      {
        return null;
      }
      
      string json;
      lock (locker)
      {
        // FileShare.ReadWrite lets this read open while another handle has the file open for
        // writing.
        using (FileStream stream = new FileStream(communalDocumentsFullPath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
        using (StreamReader reader = new StreamReader(stream))
        {
          json = reader.ReadToEnd();
        }
      }
      
      return DeserializeContextMapping(json);
    }

    public static string SerializeContextMapping(ContextMappingModel model)
    {
      return JsonConvert.SerializeObject(model);
    }

    public static ContextMappingModel DeserializeContextMapping(string json)
    {
      return !string.IsNullOrEmpty(json) ? DeserializeJSON<ContextMappingModel>(json) : null;
    }

    /// <summary>
    /// Clears mfa_details only for the "mfa_enrollment" error, adds the email and callback
    /// properties, and URL-encodes the compact JSON so it travels as one query or form value; text
    /// that is not a JSON object throws from JObject.Parse.
    /// </summary>
    public static string UrlEncodedAuthenticationData(string jsonString, string email, string callback)
    {
      dynamic json = JObject.Parse(jsonString);
      if (json.error != null && json.error.ToString() == "mfa_enrollment" && json.mfa_details != null)
      {
        json.mfa_details = null;
      }

      json.email = email;
      json.callback = callback;
      var payload = HttpUtility.UrlEncode(JsonConvert.SerializeObject(json, Formatting.None));

      return payload;
    }

    /// <summary>
    /// Tries in order the stored token, a refresh, then the interactive flow, stopping at the first
    /// success. With executeAuthorizationFlow false the flow is never called, and false is returned
    /// when the first two fail.
    /// </summary>
    public static bool AuthorizeWithMfa(SelsaRixWebService api, string url, string login, string password, Func<bool> performAuthorizationFlow, ApiAuthenticationException authenticationContent, bool executeAuthorizationFlow = true)
    {
      // ServicePointManager settings are process-wide, so they apply to every later HTTP
      // connection in the process, not only this sign-in.
      ServicePointManager.Expect100Continue = true;
      ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;

      api.GetToken(false);
      if (!string.IsNullOrEmpty(api.Token) && api.IsTokenValid())
      {
        return true;
      }

      if (!string.IsNullOrEmpty(api.RefreshToken) && api.RefreshAccessToken(url))
      {
        return true;
      }

      return executeAuthorizationFlow && performAuthorizationFlow();
    }

    /// <summary>
    /// Returns false before touching tokens when no identity provider is found for the company.
    /// Otherwise the cached token file is loaded into the service, then the same valid-token,
    /// refresh, interactive-flow order as AuthorizeWithMfa follows, with the provider passed to the
    /// flow.
    /// </summary>
    public static bool AuthorizeWithSso(SelsaRixWebService api, string url, string companyId, Func<IdentityProvider, bool> performAuthorizationFlow, bool executeAuthorizationFlow = true)
    {
      ServicePointManager.Expect100Continue = true;
      ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;

      var provider = api.RetrieveIdentityProviderInfo(companyId);
      if (provider == null)
        return false;

      var tokenData = GetTokenFromMem(api.Login, companyId);
      if (tokenData != null)
      {
        var accessToken = tokenData.Item1;
        var expirationTime = tokenData.Item2;
        var refreshToken = tokenData.Item3;
        // Loads the cached values into the service so IsTokenValid and RefreshAccessToken below
        // work on them; without a cached file the service keeps whatever token it already held.
        api.SetTokenData(accessToken, expirationTime, refreshToken, null, true);
      }

      if (!string.IsNullOrEmpty(api.Token) && api.IsTokenValid())
      {
        return true;
      }

      if (!string.IsNullOrEmpty(api.RefreshToken) && api.RefreshAccessToken(url))
      {
        return true;
      }

      return executeAuthorizationFlow && performAuthorizationFlow(provider);
    }

    /// <summary>
    /// Looks through the folder next to the common application data folder, named "Users", for the
    /// first profile that has AppData\Roaming\SelsaRix, and returns that profile's roaming folder.
    /// Returns an empty string when nothing matches or on any error.
    /// </summary>
    private static string GetPathToAppDataFolder(bool additionalSearch = true)
    {
      try
      {
        // The folder name must equal "Users" exactly, case included, and profiles are taken in the
        // order GetDirectories returns them.
        var dirInfo = new DirectoryInfo(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData))
          .Parent.GetDirectories()
          .FirstOrDefault(directory => directory.Name.Equals("Users"))
          ?.GetDirectories()
          .FirstOrDefault(user => Directory.Exists(Path.Combine(user.FullName, @"AppData\Roaming\SelsaRix")));

        if (dirInfo == null)
        {
          return string.Empty;
        }

        var result = Path.Combine(dirInfo.FullName, @"AppData\Roaming\");
        if (!Directory.Exists(result))
        {
          return string.Empty;
        }

        return result;
      }
      catch
      {
        return string.Empty;
      }
    }

    /// <summary>
    /// Returns null when the configuration for the chosen mode is incomplete, when authorization
    /// fails, when a valid token's profile has no license list, or on any exception. With a valid
    /// stored token no sign-in runs; otherwise CheckConnectionByAuth runs the full sequence with
    /// authFlow as its interactive step.
    /// </summary>
    public static SelsaRixWebService GetApi(ConfigurationModel configuration, Func<SelsaRixWebService, ConfigurationModel, object, ApiAuthenticationException, bool> authFlow)
    {
      if (configuration.SSOSignIn)
      {
        if (string.IsNullOrEmpty(configuration.UserLogin) || string.IsNullOrEmpty(configuration.SsoUrl) || string.IsNullOrEmpty(configuration.UrlApi))
        {
          Log.Warn("Utils.GetApi(). CAD integration's configuration is not set (SSO).");
          return null;
        }
      }

      if (!configuration.SSOSignIn)
      {
        if (string.IsNullOrEmpty(configuration.UserLogin) || string.IsNullOrEmpty(configuration.UserPassword) || string.IsNullOrEmpty(configuration.UrlApi))
        {
          Log.Warn("Utils.GetApi(). CAD integration's configuration is not set.");
          return null;
        }
      }

      var api = new SelsaRixWebService(configuration);
      try
      {
        api.GetToken(false);
        if (!api.IsTokenValid())
        {
          if (CheckConnectionByAuth(api, configuration, authFlow))
            return api;
        }
        else
        {
          var profile = api.GetUserProfileInfo();
          if (profile?.Licenses != null)
            return api;

          Log.Warn("Utils.GetApi(). Invalid license");
        }
      }
      catch (Exception)
      {
        Log.Warn("Utils.GetApi(). Failed to instantiate api object");
      }

      return null;
    }

    /// <summary>
    /// For password sign-in, an ApiAuthenticationException from Authorize leads to the MFA path,
    /// which hands that exception to authFlow; an expired trial or any other exception returns
    /// false.
    /// </summary>
    public static bool CheckConnectionByAuth(SelsaRixWebService api, ConfigurationModel configuration, Func<SelsaRixWebService, ConfigurationModel, object, ApiAuthenticationException, bool> authFlow)
    {
      if (configuration.SSOSignIn)
      {
        try
        {
          var url = configuration.SsoUrl;
          // The company id is the text after "company=": an address ending in "?company=acme"
          // gives "acme". Without that marker only one element remains, indexing [1] throws, and
          // the catch returns false.
          var urlParts = url.Split(new string[] { "company=" }, StringSplitOptions.RemoveEmptyEntries);
          api.Login = configuration.UserLogin;
          // In SSO mode authFlow gets the identity provider and a null exception; in the MFA path
          // below it gets a null provider and the authentication exception.
          return Utils.AuthorizeWithSso(api, configuration.UrlApi, urlParts[1], (identityProvider) => authFlow(api, configuration, identityProvider, null), true);
        }
        catch (Exception exc)
        {
          Log.Warn(exc, "Importer.CheckConnectionByAuth(). Failed to authorize with SSO");
        }

        return false;
      }

      try
      {
        return api.Authorize(configuration.UserLogin, configuration.UserPassword, configuration.UrlApi, GetPluginInfo(configuration));
      }
      catch (APITrialExpiredException apiTrialEx)
      {
        Log.Error(apiTrialEx, "Importer.CheckConnectionByAuth(). Trial expired");
      }
      catch (Exception ex)
      {
        if (!(ex is ApiAuthenticationException authenticationContent))
        {
          Log.Error(ex, "Importer.CheckConnectionByAuth(). Failed to authorize");
          return false;
        }

        try
        {
          return Utils.AuthorizeWithMfa(api, configuration.UrlApi, configuration.UserLogin, configuration.UserPassword, () => authFlow(api, configuration, null, authenticationContent), authenticationContent, true);
        }
        catch (APITrialExpiredException apiTrialEx)
        {
          Log.Error(apiTrialEx, "Importer.CheckConnectionByAuth(). Trial expired");
        }
        catch (Exception exc)
        {
          Log.Error(exc, "Importer.CheckConnectionByAuth(). Failed to authorize with MFA");
        }
      }

      return false;
    }

    /// <summary>
    /// Compares the profile's license model with the resource code, ignoring case; a null profile
    /// or model gives false, as in IsSeatBasedLicense.
    /// </summary>
    public static bool IsLegacyLicense(Profile profile)
    {
      return string.Equals(profile?.LicenseModel, Resources.ConcurrentLicenseCode, StringComparison.InvariantCultureIgnoreCase);
    }

    public static bool IsSeatBasedLicense(Profile profile)
    {
      return string.Equals(profile?.LicenseModel, Resources.SeatBasedLicenseCode, StringComparison.InvariantCultureIgnoreCase);
    }

    /// <summary>
    /// True when the license list holds the CAD system's license name, ignoring case; a null
    /// profile or list gives false. TryGetSeat makes the same check on a freshly fetched profile.
    /// </summary>
    public static bool IsSeatAvailable(ConfigurationModel configuration, Profile profile)
    {
      return !string.IsNullOrEmpty(profile?.Licenses?.Find(l => string.Equals(l, configuration.GetCadSystemLicenseName(), StringComparison.InvariantCultureIgnoreCase)));
    }

    public static bool IsPlmLicenseAvailable(Profile profile)
    {
      return !string.IsNullOrEmpty(profile?.Licenses?.Find(l => string.Equals(l, Resources.PLMLicenseCode, StringComparison.InvariantCultureIgnoreCase)));
    }

    public static bool TryGetSeat(SelsaRixWebService api, ConfigurationModel configuration)
    {
      return !string.IsNullOrEmpty(api.GetUserProfileInfo()?.Licenses?.Find(l => string.Equals(l, configuration.GetCadSystemLicenseName(), StringComparison.InvariantCultureIgnoreCase)));
    }

    /// <summary>
    /// Registers a license session and stores the returned id in FpId. On a session license error
    /// before any session was enabled, the server message goes to showMessageProvider; on consent
    /// the other session is deleted with force and a new one registered. If a session was already
    /// enabled, the provider gets null and false is returned. Other errors are logged and return
    /// false.
    /// </summary>
    public static bool CheckLicenseSession(SelsaRixWebService api, ConfigurationModel configuration, Func<string, bool> showMessageProvider)
    {
      try
      {
        configuration.FpId = api.RegisterSession(configuration.GetCadSystemDisplayName(), configuration.FpId);

        if (!configuration.LicenseSessionEnabled)
          configuration.LicenseSessionEnabled = true;

        return true;
      }
      catch (APISessionLicenseException apiEx)
      {
        if (!configuration.LicenseSessionEnabled)
        {
          if (!showMessageProvider(apiEx.Message))
          {
            return false;
          }

          api.DeleteSession(true, configuration.FpId, configuration.GetCadSystemDisplayName());
          configuration.FpId = api.RegisterSession(configuration.GetCadSystemDisplayName(), configuration.FpId);
          configuration.LicenseSessionEnabled = true;

          Log.Info("Forced sign out of other session and registered new session");
          return true;
        }

        showMessageProvider(null);
        return false;
      }
      catch (Exception ex2)
      {
        Log.Error("Utils.CheckLicenseSession(). Failed to register the user session: " + ex2.Message);
        return false;
      }
    }

    /// <summary>
    /// Does nothing unless a session was registered; FpId and the flag are cleared only after a
    /// successful delete, so a failed delete can be tried again.
    /// </summary>
    public static void DeleteLicenseSession(SelsaRixWebService api, ConfigurationModel configuration)
    {
      if (!configuration.LicenseSessionEnabled)
        return;

      try
      {
        api.DeleteSession(false, configuration.FpId, configuration.GetCadSystemDisplayName());
        configuration.FpId = null;
        configuration.LicenseSessionEnabled = false;
      }
      catch (Exception ex)
      {
        Log.Error("Failed to delete session: " + ex.Message);
      }
    }

    public static string GetPluginInfo(ConfigurationModel configuration)
    {
      // The display name comes first, then the assembly version from GetExtractorVersion, and the
      // result is passed to Authorize in CheckConnectionByAuth.
      return "Name: " + configuration.GetCadSystemDisplayName() + ", Version: " + GetExtractorVersion();
    }

    public static bool CheckConnection(string apiUrl)
    {
      // Builds a service with empty login and password, so no stored credentials take part in the
      // check.
      var webService = new SelsaRixWebService(string.Empty, string.Empty, apiUrl);

      return webService.CheckConnection();
    }

    /// <summary>
    /// Each character multiplies the hash by 33 (shift by 5 plus itself) and adds the character
    /// code; the mask clears the sign bit after each step, so the result is never negative. For
    /// "a": 5381 × 33 + 97 = 177670. Overflow wraps in the default unchecked context before the
    /// mask.
    /// </summary>
    public static int DJB2HashCode(string str)
    {
      int hash = 5381;
      foreach (char c in str)
      {
        hash = (hash << 5) + hash + c;
        hash &= int.MaxValue;
      }
      return hash;
    }

    /// <summary>
    /// SHA-256 over the whole content, returned as padded Base64 of 44 characters; ReadWrite
    /// sharing lets the hash run while another process has the file open for writing.
    /// </summary>
    public static string GetFileHash(string filePath)
    {
      using (FileStream fs = new FileStream(filePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
      using (var sha = new SHA256Managed())
      {
        var hash = sha.ComputeHash(fs);
        return Convert.ToBase64String(hash);
      }
    }

    /// <summary>
    /// Depth-first with each parent before its children: A with children B and C, where B has child
    /// D, gives A, B, D, C. The list holds the same item objects, not copies.
    /// </summary>
    public static List<Models.BoMStructure.CommonBoMStructure.BoMDocument.Item> GetFlattenedItems(List<Models.BoMStructure.CommonBoMStructure.BoMDocument.Item> items)
    {
      var allDocumentItems = new List<Models.BoMStructure.CommonBoMStructure.BoMDocument.Item>();

      void FlattenItems(List<Models.BoMStructure.CommonBoMStructure.BoMDocument.Item> currentItems)
      {
        foreach (var item in currentItems)
        {
          allDocumentItems.Add(item);
          if (item.items != null && (item.items.Count > 0))
          {
            FlattenItems(item.items);
          }
        }
      }

      FlattenItems(items);

      return allDocumentItems;
    }

    /// <summary>
    /// Only a read-only file is handled: the flag is cleared and the file deleted. Other access
    /// failures log the original exception, and errors during this handling are logged, not thrown.
    /// </summary>
    public static void HandleUnauthorizedFileAccessException(string filePath, UnauthorizedAccessException accessException)
    {
      try
      {
        var attributes = File.GetAttributes(filePath);

        if ((attributes & FileAttributes.ReadOnly) == FileAttributes.ReadOnly)
        {
          attributes &= ~FileAttributes.ReadOnly;
          File.SetAttributes(filePath, attributes);
          File.Delete(filePath);
        }
        else
        {
          Log.Error(accessException, "HandleUnauthorizedFileAccessException. Unauthorized access but not read-only. path:'{0}'", filePath);
        }
      }
      catch (Exception ex)
      {
        Log.Error(ex, "HandleUnauthorizedFileAccessException. Error deleting file after handling UnauthorizedAccessException. path:'{0}'", filePath);
      }
    }

    /// <summary>
    /// Retries only when the failure left a status under exceptionId in api.ExceptionStatusCodes;
    /// TryRemove consumes it so a stale code is not reused. Codes 0, 409, 429 and 504 retry after
    /// the delay, and any other code, or none, throws at once. With maxRetries 3 the operation runs
    /// at most three times with two delays; maxRetries of 0 or less throws without running it.
    /// </summary>
    public static T ExecuteWithRetry<T>(SelsaRixWebService api, Func<T> operation, string exceptionId, int maxRetries = 3, int delayMilliseconds = 3000)
    {
      int attempt = 0;
      while (attempt < maxRetries)
      {
        try
        {
          return operation();
        }
        catch (Exception ex)
        {
          if (api.ExceptionStatusCodes.TryRemove(exceptionId, out var status))
          {
            switch (status)
            {
              case 0:
              case 409:
              case 429:
              case 504:
                attempt++;

                if (attempt >= maxRetries)
                {
                  throw new Exception($"Failed after {maxRetries} attempts: {ex.Message}", ex);
                }

                Log.Info($"Utils. ExecuteWithRetry: StatusCode: {status}: an attempt to retry the request. attempt: {attempt}");
                // Task.Delay(...).Wait() blocks the calling thread for the whole delay.
                Task.Delay(delayMilliseconds).Wait();
                continue;
              default:
                throw new Exception($"Request failed with status code: {status}, {ex.Message}", ex);
            }
          }

          throw new Exception($"Failed to continue with retry attempts: {ex.Message}", ex);
        }
      }

      throw new Exception($"Failed to execute the request after {maxRetries} attempts");
    }

    /// <summary>
    /// SHA-256 of the UTF-8 text as URL-safe Base64 without padding: 32 bytes give 44 Base64
    /// characters ending in one "=", so 43 remain.
    /// </summary>
    public static string EncodeString(string input)
    {
      byte[] hashBytes;
      using (var sha = SHA256.Create())
      {
        hashBytes = sha.ComputeHash(Encoding.UTF8.GetBytes(input));
      }
      return Convert.ToBase64String(hashBytes).Replace('+', '-').Replace('/', '_').TrimEnd('=');
    }

    /// <summary>
    /// Keeps the extension and replaces the base name with the first 32 characters of its hash:
    /// "report.txt" becomes 32 hash characters plus ".txt", and the same name always maps to the
    /// same result.
    /// </summary>
    public static string EncodeFileName(string originalFileName)
    {
      string extension = Path.GetExtension(originalFileName);
      string fileName = EncodeString(Path.GetFileNameWithoutExtension(originalFileName));
      fileName = fileName.Length > 32 ? fileName.Substring(0, 32) : fileName;

      return fileName + extension;
    }

    /// <summary>
    /// A bare file name has an empty directory and returns an empty string without moving anything.
    /// An existing file at the target is deleted first because File.Move throws when the
    /// destination exists, so that file is lost.
    /// </summary>
    public static string RenameFileToHashedName(string filePath)
    {
      string directoryPath = Path.GetDirectoryName(filePath);
      string encodedFileName = Utils.EncodeFileName(Path.GetFileName(filePath));

      if (string.IsNullOrEmpty(directoryPath))
      {
        return string.Empty;
      }

      var encodedPath = Path.Combine(directoryPath, encodedFileName);

      if (File.Exists(encodedPath))
      {
        File.Delete(encodedPath);
      }

      File.Move(filePath, encodedPath);

      return encodedPath;
    }

    /// <summary>
    /// Returns an empty array, never null, when the lookup throws.
    /// </summary>
    public static Process[] GetFileManagerProcess()
    {
      try
      {
        var processes = Process.GetProcessesByName("SelsaRix File Manager");
        if (processes.Length == 0)
        {
          // Fall back to the process name used by older versions
          processes = Process.GetProcessesByName("SelsaRix Workspace Manager");
        }
        return processes;
      }
      catch (Exception ex)
      {
        Log.Error(ex, "Utils.GetProcessesByName(). Failed to get File Manager processes'");
      }

      return Array.Empty<Process>();
    }

    /// <summary>
    /// Depends only on whether the file manager executable exists at its fixed path.
    /// </summary>
    public static bool ShouldStartWmInSolidWorks()
    {
      return IsWorkspaceManagerInstalled();
    }

    public static bool ShouldUseSwOutdatedApproach()
    {
      var compareVersion = new System.Version(1, 0, 4373, 0);
      var missingVersion = new System.Version(1, 0, 0, 0);
      var installLocationVersion = TryGetFileVersion(GetSolidworksInstallLocation());

      if (installLocationVersion == null)
        return false;

      return installLocationVersion <= compareVersion && installLocationVersion != missingVersion;
    } 
    
    /// <summary>
    /// Same rule with limit 1.0.4365.0, checked against whichever executable
    /// GetWorkspaceManagerInstallLocation returns.
    /// </summary>
    public static bool ShouldUseFmOutdatedApproach()
    {
      var compareVersion = new System.Version(1, 0, 4365, 0);
      var missingVersion = new System.Version(1, 0, 0, 0);
      var installLocationVersion = TryGetFileVersion(GetWorkspaceManagerInstallLocation());

      if (installLocationVersion == null)
        return false;

      return installLocationVersion <= compareVersion && installLocationVersion != missingVersion;
    }

    /// <summary>
    /// Prefers the File Manager executable and otherwise returns the Workspace Manager path without
    /// checking it, so IsWorkspaceManagerInstalled is true when either file exists.
    /// </summary>
    public static string GetWorkspaceManagerInstallLocation()
    {
      if (File.Exists(@"C://Program Files//SelsaRix//WorkspaceService//SelsaRix File Manager.exe"))
      {
        return @"C://Program Files//SelsaRix//WorkspaceService//SelsaRix File Manager.exe";
      }
      return @"C://Program Files//SelsaRix//WorkspaceService//SelsaRix Workspace Manager.exe";
    }

    public static string GetSolidworksInstallLocation()
    {
      return @"C://Program Files//SelsaRix//SolidWorksBOMExtractor//SelsaRixSolidWorksAddIn.dll";
    }

    public static bool IsWorkspaceManagerInstalled()
    {
      return File.Exists(GetWorkspaceManagerInstallLocation());
    }

    /// <summary>
    /// Serializes <paramref name="data"/> and prepares it for transfer over named pipes as a Base64 string.
    /// Payloads up to <see cref="PipeInlineThresholdBytes"/> are sent inline in a Base64-encoded envelope;
    /// anything larger is staged in a temp file and a Base64-encoded reference envelope is returned instead.
    /// The receiver must call <see cref="ReadPipePayload{T}"/> to deserialize.
    /// </summary>
    /// <param name="data">Object to transfer</param>
    /// <param name="cachePrefix">Optional file-name prefix to identify the message type in the cache folder</param>
    public static string WritePipePayload<T>(T data, string cachePrefix = "payload")
    {
      var asJson = JsonConvert.SerializeObject(data);

      // The older approach sends the bare JSON in Base64 with no envelope and no size limit;
      // ReadPipePayload runs the same checks to decode it.
      if (Utils.ShouldUseSwOutdatedApproach() || Utils.ShouldUseFmOutdatedApproach())
      {
        return asJson.Base64Encode();
      }

      PipeEnvelope envelope;
      // Counted in UTF-8 bytes, the encoding the cache file is written in.
      var byteCount = Encoding.UTF8.GetByteCount(asJson);

      if (byteCount <= PipeInlineThresholdBytes)
      {
        envelope = new PipeEnvelope { Payload = asJson, IsFileBacked = false };
      }
      else
      {
        try
        {
          var cacheFolderPath = GetPipeCacheFolderPath();
          if (!Directory.Exists(cacheFolderPath))
          {
            Directory.CreateDirectory(cacheFolderPath);
          }

          // The "N" format gives 32 hex digits without hyphens, so with prefix "payload" the name
          // is "payload_" plus 32 hex digits plus ".json", unique in practice across concurrent
          // writers.
          var fileName = $"{cachePrefix}_{Guid.NewGuid():N}.json";
          var filePath = Path.Combine(cacheFolderPath, fileName);

          File.WriteAllText(filePath, asJson, Encoding.UTF8);

          envelope = new PipeEnvelope { CacheFilePath = filePath, IsFileBacked = true };
        }
        catch (Exception exc) when (exc is IOException || exc is UnauthorizedAccessException)
        {
          Log.Warn("Utils.WritePipePayload. Failed to write cache file, falling back to inline payload: " + exc.Message);
          envelope = new PipeEnvelope { Payload = asJson, IsFileBacked = false };
        }
      }

      // Both forms end as one Base64 string, free of quotes and line breaks.
      return JsonConvert.SerializeObject(envelope).Base64Encode();
    }

    /// <summary>
    /// Reads a pipe message produced by <see cref="WritePipePayload{T}"/>.
    /// For inline payloads deserializes directly; for file-backed payloads reads, deserializes and deletes the temp file.
    /// </summary>
    public static T ReadPipePayload<T>(string envelopeBase64)
    {
      if (string.IsNullOrEmpty(envelopeBase64))
        return default(T);

      try
      {
        // Invalid Base64 throws here, and the outer catch turns it into default(T).
        var decoded = envelopeBase64.Base64Decode();

        if (Utils.ShouldUseSwOutdatedApproach() || Utils.ShouldUseFmOutdatedApproach())
        {
          return JsonConvert.DeserializeObject<T>(decoded);
        }

        var envelope = JsonConvert.DeserializeObject<PipeEnvelope>(decoded);

        if (envelope == null)
          return default(T);

        if (!envelope.IsFileBacked)
        {
          return JsonConvert.DeserializeObject<T>(envelope.Payload);
        }

        // Validate the path before touching the filesystem to prevent path traversal attacks.
        // A tampered pipe message could carry an arbitrary filePath (e.g. ..\..\windows\system.ini).
        var cacheFolderPath = GetPipeCacheFolderPath();
        // GetFullPath resolves ".." segments before the prefix test; a null path throws and ends
        // in the outer catch.
        var resolvedPath = Path.GetFullPath(envelope.CacheFilePath);
        
        // Appending the separator stops a sibling folder such as "pipe_cache2" from passing the
        // prefix test. Under SYSTEM the folder can differ from the writer's, and the file is then
        // rejected.
        if (!resolvedPath.StartsWith(cacheFolderPath + Path.DirectorySeparatorChar, StringComparison.OrdinalIgnoreCase))
        {
          Log.Error("Utils.ReadPipePayload. Cache file path '" + envelope.CacheFilePath + "' is outside the expected cache folder. Rejected.");
          return default(T);
        }
        
        if (!File.Exists(resolvedPath))
        {
          Log.Error("Utils.ReadPipePayload. Cache file not found: " + resolvedPath);
          return default(T);
        }

        // The file is deleted after reading, so each cached payload can be read once; reading the
        // same message again finds no file and returns default(T).
        var result = JsonConvert.DeserializeObject<T>(File.ReadAllText(resolvedPath, Encoding.UTF8));

        try
        {
          File.Delete(resolvedPath);
        }
        catch (Exception deleteEx)
        {
          Log.Warn("Utils.ReadPipePayload. Failed to delete cache file '" + resolvedPath + "': " + deleteEx.Message);
        }

        return result;
      }
      catch (Exception exc)
      {
        Log.Error("Utils.ReadPipePayload. Failed to read pipe payload: " + exc.Message);
        return default(T);
      }
    }

    private static string GetPipeCacheFolderPath()
    {
      var appDataPath = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
      // Under the SYSTEM account the roaming folder found is that of the first user profile
      // holding a SelsaRix folder; if none is found the path becomes relative to the working
      // directory.
      if (WindowsIdentity.GetCurrent().IsSystem)
      {
        appDataPath = GetPathToAppDataFolder();
      }

      return Path.Combine(appDataPath, "SelsaRix", "pipe_cache");
    }

    /// <summary>
    /// Reads the stored token data, including the company id, from a token file.
    /// </summary>
    private static Tuple<string, DateTime, string, string> GetCredentialsWithCompanyId(string path)
    {
      // FileMode.Open throws for a missing file. ReadLine returns null past the end, so a short or
      // empty file gives null fields and a DateTime.MinValue expiry.
      using (var stream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.Read))
      using (var reader = new StreamReader(stream))
      {
        var accessToken = reader.ReadLine();
        var expiresAt = Utils.ConvertISO8601StringToDateTime(reader.ReadLine());
        var refreshToken = reader.ReadLine();
        var companyId = reader.ReadLine();

        return new Tuple<string, DateTime, string, string>(accessToken, expiresAt, refreshToken, companyId);
      }
    }

    /// <summary>
    /// Goes through ToString, so a JSON string or a JToken both parse; null, and any parse failure
    /// after a logged warning, give a default pattern.
    /// </summary>
    public static PartNumberPattern GetPartNumberPatternFromObject(object pnPattern)
    {
      try
      {
        return pnPattern != null ? JsonConvert.DeserializeObject<PartNumberPattern>(pnPattern.ToString()) : new PartNumberPattern();
      }
      catch (Exception e)
      {
        Log.Warn("PnGenerator.GeneratePartNumbersAdvancedContext(). Failed to get part number pattern from object with message '{0}'. Default pattern will be used. ", e.Message);
      }

      return new PartNumberPattern();
    }

    /// <summary>
    /// Compares the six string fields ordinally, where two nulls count as equal.
    /// </summary>
    public static bool PartNumberPatternAreEqual(PartNumberPattern leftPattern, PartNumberPattern rightPattern)
    {
      return string.Equals(leftPattern.SeqStart, rightPattern.SeqStart) && string.Equals(leftPattern.SeqEnd, rightPattern.SeqEnd) &&
             string.Equals(leftPattern.SeqStep, rightPattern.SeqStep) && string.Equals(leftPattern.Separator, rightPattern.Separator) &&
             string.Equals(leftPattern.Suffix, rightPattern.Suffix) && string.Equals(leftPattern.Prefix, rightPattern.Prefix);
    }
  }
}
