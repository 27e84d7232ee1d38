/*
 * Works out which license tier the current user holds and runs the key and trial activation flows,
 * keeping the answer in HKCU registry values, app config and static fields. The static constructor
 * loads stored keys and feature flags and runs the start-up calls on Kc. GetLicense,
 * GetAntiTrackLicense and GetMIDALINAntiTrackLicense combine a server product-status lookup with
 * stored epochs to choose a License value. They then write derived values such as LicenseType,
 * p_atlex, p_tos and p_atlst back, and later offline runs read these as a fallback. The activation
 * methods check input, activate the key, update registry and config, then re-evaluate through
 * those getters. ProductStatus, ProductTitle, ActivationKey, DaysLeft, LicenseDisabled and
 * HasSeenHowTo are shared static state that whichever method runs last overwrites, including a
 * background task.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using NLog;
using PrivacyCore;
using PrivacyCore.Helper;
using static PrivacyCore.PrivacyCore;
using PrivacyCore.Models;
using PrivacyCore.Models.Constants;
using PrivacyCore.Models.Enum;
using Upd;

namespace PrivacySDK.Lic
{
  /// <summary>
  /// Every member is static, so the class holds one process-wide license state that all callers and
  /// background tasks share.
  /// </summary>
  public class LicenseHelper
  {
    #region CONSTRUCTOR

    /// <summary>
    /// Runs once before the first use of any static member. The field initializers below run before
    /// this body, so the registry values read here replace their defaults. An exception stops the
    /// remaining steps. The init flags then keep their false initial values, and GetLicense returns
    /// License.Free without touching Kc.
    /// </summary>
    static LicenseHelper()
    {
      try
      {
        ActivationKey =
          Instance.RegistryHelper.GetHKCUKeyValue("ActivationKey").String();
        BasicActivationKey =
          Instance.RegistryHelper.GetHKCUKeyValue("BasicActivationKey").String();

        bool bFlag = false;
        // bool.TryParse sets bFlag to false when the stored text is missing or not "true"/"false",
        // so each feature flag is off unless the registry holds a parseable true.
        bool.TryParse(Instance.RegistryHelper.GetHKCUKeyValue("IsFreemiumAvailable").String(),
          out bFlag);
        TrialAvailable = bFlag;

        bFlag = false;
        bool.TryParse(Instance.RegistryHelper.GetHKCUKeyValue("IsDWSAvailable").String(),
          out bFlag);
        DWSAvailable = bFlag;

        bFlag = false;
        bool.TryParse(Instance.RegistryHelper.GetHKCUKeyValue("IsEliteAvailable").String(),
          out bFlag);
        EliteAvailable = bFlag;

        Kc = new Ekc.KeyCheck(0u, 0, 0, 0, "LICENSE_SERVER_KEY_PLACEHOLDER",
          Assembly.GetExecutingAssembly().Location);
        Aa = new Ekc.AutoActivation();
        Uc = new UpdateCheck(0u, 0u, 0u);

        // OpenKeySrv runs before InitLicKey. If InitLicKey reports false, the pair is retried once
        // after a two-second pause, and both flags take the retry's results. GetLicense refuses
        // any paid tier unless both end up true.
        OpenKeySrvInitialized = Kc.OpenKeySrv(0);
        LicenseInitialized = Kc.InitLicKey();
        if (!LicenseInitialized)
        {
          Thread.Sleep(2000);
          OpenKeySrvInitialized = Kc.OpenKeySrv(0);
          LicenseInitialized = Kc.InitLicKey();
        }
      }
      catch (Exception e)
      {
        // LogHelper is reached with a null-conditional, so a missing logger does not throw out of
        // the static constructor.
        Instance.LogHelper?.Logger.Error(e, "LicenseHelper");
      }
    }

    #endregion

    #region VARIABLES

    public static Ekc.KeyCheck Kc;

    public static Ekc.AutoActivation Aa;

    public static UpdateCheck Uc;

    public static ReturnStatus rstatus;

    /// <summary>
    /// Set by the static constructor. GetLicense treats false here as "no paid license possible".
    /// </summary>
    public static bool OpenKeySrvInitialized = false;

    public static bool LicenseInitialized = false;

    /// <summary>
    /// Loaded from IsFreemiumAvailable. TrialActivate returns false without saving anything while
    /// this is false.
    /// </summary>
    public static bool TrialAvailable;

    /// <summary>
    /// Loaded from IsDWSAvailable. IsPlus returns false without any network call while this is
    /// false.
    /// </summary>
    public static bool DWSAvailable;

    /// <summary>
    /// Loaded from IsEliteAvailable. It gates IsElite, and in LicenseActivate it gates the
    /// Plus-to-Elite upgrade.
    /// </summary>
    public static bool EliteAvailable;

    /// <summary>
    /// True when the last product-status response carried error code 121, the same code
    /// LicenseActivate reports as "activation_key_disabled". The MIDALIN getter can also set it
    /// offline from a stored disabled epoch.
    /// </summary>
    public static bool LicenseDisabled = false;

    /// <summary>
    /// Days of trial or pre-auth left, as last computed by a getter. GetAntiTrackLicense leaves it
    /// untouched when the result is FreeActive.
    /// </summary>
    public static int DaysLeft = 0;

    /// <summary>
    /// Holds the last failure body that IsElite parsed, or a synthetic "unexpected" record when
    /// even that parse failed.
    /// </summary>
    public static VPNLocationFailure vpnEndpointError;

    public static string ProductTitle = "";

    /// <summary>
    /// The key currently in use. Activation paths replace it, and the getters pass it to
    /// GetProductStatus.
    /// </summary>
    public static string ActivationKey = string.Empty;

    /// <summary>
    /// The key that was active before a Plus or Elite upgrade replaced it. First-time activation in
    /// LicenseActivate clears it.
    /// </summary>
    public static string BasicActivationKey = string.Empty;

    /// <summary>
    /// Mirrors the HasSeenHowTo config value. The getters refresh it, and the MIDALIN getter uses
    /// it to tell a first run apart from an expired trial.
    /// </summary>
    public static bool HasSeenHowTo = false;

    #endregion

    #region PRIVATE & PUBLIC

    /// <summary>
    /// The last product-status response. Each getter and activation overwrites it; on a failed
    /// lookup the getters store an empty response object instead of null.
    /// </summary>
    private static Ekasrv.Server.GetProductStatusRes ProductStatus;

    /// <summary>
    /// Chooses a tier from server and local data. A registered key with an acceptable server status
    /// yields Elite, Plus or FreeActive. Otherwise a valid freemium trial with a stored email
    /// yields FreeActiveValid. Anything else, including any exception, yields Free.
    /// </summary>
    public static License GetLicense()
    {
      try
      {
        // If the start-up calls failed, no server query is attempted and only the Free tier is
        // possible.
        if (!OpenKeySrvInitialized || !LicenseInitialized) return License.Free;
        var connectionStatus = true;
        try
        {
          ProductStatus = Aa.GetProductStatus(ActivationKey);
          // connectionStatus is true only for error code 0. A null response compares as not equal
          // to 0, so it counts as a failed connection.
          connectionStatus = ProductStatus?.ErrorCode == 0;
        }
        catch (Exception e)
        {
          // After a failed lookup, an empty response object replaces ProductStatus, so the
          // error-code reads below have an object to read.
          ProductStatus = new Ekasrv.Server.GetProductStatusRes();
          Instance.LogHelper?.Logger.Warn(e);
          // Offline fallback: the connection is treated as fine unless the stored LicenseType is
          // "freelimited". Convert.ToString turns a missing value into an empty string, which also
          // counts as fine.
          connectionStatus = Convert.ToString(Instance.RegistryHelper.GetHKCUKeyValue("LicenseType"))?.ToLower()
            ?.Trim() != "freelimited";
        }

        LicenseDisabled = ProductStatus?.ErrorCode == 121;
        ProductTitle = ProductStatus?.ProductTitle;

        // The paid path needs a registered key, a reachable server, and neither error 121
        // (disabled) nor 101 (which LicenseActivate reports as "activation_key_not_found").
        if (Kc.IsRegistered() && ProductStatus.ErrorCode != 121 && connectionStatus &&
            ProductStatus.ErrorCode != 101)
        {
          License updated = License.FreeActive;

          // The stored LicenseType becomes the candidate answer. It is returned unchanged when
          // there is no internet, and it lets a stored Elite tier survive an inconclusive Elite
          // check.
          Enum.TryParse(
            Instance.RegistryHelper.GetHKCUKeyValue(ConfigKey.LicenseType)
              ?.String(),
            out updated);

          if (!Instance.CommonHelper.CheckForInternetConnection())
            return updated;

          bool downgrade;
          // Elite is kept when the server confirms it, or when the stored tier is Elite and
          // IsElite saw no downgrade message. For example, an unreadable VPN endpoint reply keeps
          // a stored Elite tier, while the message "vpn subscription expired" drops it to the Plus
          // check.
          if (IsElite(ActivationKey, out downgrade) ||
              (updated == License.EliteActive && !downgrade))
            return License.EliteActive;
          if (IsPlus(ActivationKey))
            return License.PlusActive;
          return License.FreeActive;
        }

        // Reached when the key is unregistered, disabled, not found or unreachable. From here the
        // result depends only on the local freemium trial.
        var freemiumAvailable = false;
        var freemiumParsed = bool.TryParse(
          Instance.RegistryHelper.GetHKCUKeyValue("IsFreemiumAvailable")
            ?.String(),
          out freemiumAvailable);

        var hasSeenHowTo = false;
        bool.TryParse(
          Instance.ConfigHelper.GetValue(ConfigKey.HasSeenHowTo)
            ?.String(),
          out hasSeenHowTo);

        HasSeenHowTo = hasSeenHowTo;
        if (freemiumParsed && freemiumAvailable)
        {
          var UserEmail = Instance.RegistryHelper.GetHKCUKeyValue(ConfigKey.UserEmail)
            .String();
          var networkTime = Instance.CommonHelper.GetNetworkTime();
          // A missing or unparseable install epoch falls back to DateTime.MinValue. DaysLeft then
          // becomes hugely negative and the result is Free.
          var freemiumInstallDateFull = Instance.RegistryHelper.GetHKCUKeyValue("epochAtInstall")
            .String()
            .EpochToLocal() ?? DateTime.MinValue;
          // Days until the 30-day trial ends, rounded. For example, an install 10.4 days ago gives
          // 19.6 days, which is stored as 20.
          DaysLeft = (int) Math.Round((freemiumInstallDateFull.AddDays(30) - networkTime).TotalDays);

          // The end-of-trial check compares dates only. On the calendar day the 30 days run out
          // the trial is already over, whatever DaysLeft says. A blank stored email also forces
          // Free.
          return !string.IsNullOrWhiteSpace(UserEmail) && freemiumInstallDateFull.AddDays(30).Date > networkTime.Date
            ? License.FreeActiveValid
            : License.Free;
        }

        DaysLeft = 0;
        return License.Free;
      }
      catch (Exception ex)
      {
        Instance.LogHelper?.Logger.Error(ex, "GetLicense");
        return License.Free;
      }
    }

    /// <summary>
    /// Decides whether the key grants Elite by asking the VPN endpoint for locations. A non-empty
    /// location list means Elite. When the reply is an error body, downgrade reports whether its
    /// message means the subscription is gone, which lets GetLicense drop a stored Elite tier.
    /// </summary>
    private static bool IsElite(string activationKey, out bool downgrade)
    {
      downgrade = false;
      try
      {
        // ActivationKeyValid returns error text for a bad key and blank text for a good one. The
        // same rule lets LicenseActivate pass its result straight back as an error code.
        if (!EliteAvailable || string.IsNullOrWhiteSpace(activationKey) ||
            !string.IsNullOrWhiteSpace(Instance.CommonHelper.ActivationKeyValid(activationKey)))
          return false;

        // With no APIHelper, response is null. JsonConvert rejects a null string, so both parses
        // fail and the "unexpected" record below is stored.
        var response = Instance.APIHelper?.VPNEndpoint(activationKey);

        try
        {
          // An empty JSON array gives false with downgrade still false. That case is not Elite,
          // but a stored Elite tier in GetLicense stays Elite.
          return JsonConvert.DeserializeObject<List<VPNLocation>>(response)
            ?.Any() ?? false;
        }
        catch (Exception e)
        {
          Instance.LogHelper?.Logger.Warn(e, "IsElite - Parse Raw Response");

          try
          {
            // The reply was not a location list, so it is read again as a failure body with status
            // and message.
            vpnEndpointError = JsonConvert.DeserializeObject<VPNLocationFailure>(response);

            if (vpnEndpointError != null && !string.IsNullOrWhiteSpace(vpnEndpointError.message))
            {
              // The message is lowercased and trimmed before comparing, so "Inactive Account "
              // matches "inactive account".
              vpnEndpointError.message = vpnEndpointError.message.ToLower()
                .Trim();
              // Only these three messages set downgrade. Any other failure message leaves
              // downgrade false, so a stored Elite tier survives it.
              downgrade = vpnEndpointError.message == "vpn subscription expired"
                          || vpnEndpointError.message == "no activation_key found"
                          || vpnEndpointError.message == "inactive account";
            }

            Instance.LogHelper?.Logger.Info(e, response);
          }
          catch (Exception ex)
          {
            Instance.LogHelper?.Logger.Warn(ex, "IsElite - Parse Fail Response");
            // When the failure body cannot be parsed either, a fixed "unexpected" record is stored
            // so readers of vpnEndpointError still find a non-null value.
            vpnEndpointError = new VPNLocationFailure
            {
              status = "unexpected",
              message = "Unexpected error occurred"
            };
          }

          return false;
        }
      }
      catch (Exception e)
      {
        // Outer failures, such as an exception from ActivationKeyValid or VPNEndpoint, return
        // false with downgrade still false.
        Instance.LogHelper?.Logger.Error(e, "IsElite");
        return false;
      }
    }

    /// <summary>
    /// Decides Plus eligibility from the DWS authentication call, with the same key checks as
    /// IsElite. A null APIHelper or a null result counts as false.
    /// </summary>
    private static bool IsPlus(string activationKey)
    {
      try
      {
        if (!DWSAvailable || string.IsNullOrWhiteSpace(activationKey) ||
            !string.IsNullOrWhiteSpace(Instance.CommonHelper.ActivationKeyValid(activationKey)))
          return false;

        var response = Instance.APIHelper?.DWSAuthentication(activationKey);
        return response ?? false;
      }
      catch (Exception e)
      {
        Instance.LogHelper?.Logger.Error(e, "IsPlus");
        return false;
      }
    }

    /// <summary>
    /// Registers a trial email and reports the resulting tier through updated. It returns false,
    /// leaving updated equal to _current, when trials are off or the email is blank or invalid. It
    /// returns true once the email is stored and the tier re-evaluated.
    /// </summary>
    public static bool TrialActivate(string _email, string _source, License _current, out License updated)
    {
      updated = _current;

      try
      {
        // The source is normalised so the "welcome" comparison below ignores case and surrounding
        // spaces.
        _source = !string.IsNullOrWhiteSpace(_source)
          ? _source.Trim()
            .ToLower()
          : string.Empty;

        if (!TrialAvailable || string.IsNullOrWhiteSpace(_email))
          return false;

        if (!Instance.CommonHelper.EmailValid(_email))
          return false;

        // The email must be saved before GetLicense runs, because GetLicense's trial branch
        // returns FreeActiveValid only when a stored UserEmail is present.
        Instance.RegistryHelper.SaveHKCUKeyValue(ConfigKey.UserEmail, _email);
        Instance.ConfigHelper.UpdateValueByKey(ConfigKey.UserEmail, _email);

        updated = GetLicense();

        // A welcome-screen trial that yields a non-Free tier starts setup onboarding. Every other
        // outcome marks onboarding as done.
        if (updated != License.Free && _source == "welcome")
          Instance.ConfigHelper.UpdateValueByKey(ConfigKey.OnBoardingSteps, "BeginSetup");
        else
          Instance.ConfigHelper.UpdateValueByKey(ConfigKey.OnBoardingSteps, "Done");

        // The resulting tier is saved as LicenseType, which GetLicense reads back as its offline
        // answer.
        Instance.RegistryHelper.SaveHKCUKeyValue("LicenseType", updated.String());
        return true;
      }
      catch (Exception e)
      {
        // Unlike most handlers here, LogHelper is used without a null check. With no logger the
        // catch block itself throws to the caller.
        Instance.LogHelper.Logger.Error(e);
        return false;
      }
    }

    /// <summary>
    /// Activates a key and reports the new tier through updated. It returns an empty string on
    /// success or a short error code such as "invalid_email", "no_internet" or
    /// "activation_key_not_found". From Free or trial it first activates the key; from FreeActive
    /// or Plus it only tries to upgrade.
    /// </summary>
    public static string LicenseActivate(string _email, string _activationKey, string _source, License current,
      out License updated)
    {
      updated = current;
      _source = string.IsNullOrWhiteSpace(_source) ? string.Empty : _source.ToLower()
        .Trim();

      try
      {
        // An email may be omitted only when one is already stored. A supplied email must also pass
        // EmailValid.
        if (string.IsNullOrWhiteSpace(_email) && string.IsNullOrWhiteSpace(
            Instance.RegistryHelper.GetHKCUKeyValue(ConfigKey.UserEmail)
              .String()))
          return "invalid_email";

        if (!string.IsNullOrWhiteSpace(_email) && !Instance.CommonHelper.EmailValid(_email))
          return "invalid_email";

        // Any non-blank text from ActivationKeyValid is the error code returned to the caller.
        var result = Instance.CommonHelper.ActivationKeyValid(_activationKey);
        if (!string.IsNullOrWhiteSpace(result))
          return result;

        // Free and trial users need a full activation first. Already-active tiers skip straight to
        // the upgrade checks.
        if (current == License.Free || current == License.FreeActiveValid)
        {
          if (Aa.AutoActivate(Kc, _activationKey))
          {
            // After a successful activation, the epoch, key and email are stored in registry and
            // config. BasicActivationKey is cleared because there is no earlier paid key to keep.
            Instance.RegistryHelper.SaveHKCUKeyValue(ConfigKey.EpochAtActivation, DateTime.Now.LocalToEpoch());
            Instance.RegistryHelper.SaveHKCUKeyValue(ConfigKey.ActivationKey, _activationKey);
            Instance.ConfigHelper.UpdateValueByKey(ConfigKey.ActivationKey, _activationKey);
            Instance.RegistryHelper.SaveHKCUKeyValue(ConfigKey.BasicActivationKey, "");
            Instance.RegistryHelper.SaveHKCUKeyValue(ConfigKey.UserEmail, _email);
            Instance.ConfigHelper.UpdateValueByKey(ConfigKey.UserEmail, _email);

            ActivationKey = _activationKey;
            BasicActivationKey = "";
            // Fetches the product status again so ProductTitle reflects the newly activated key.
            ProductStatus = Aa.GetProductStatus(_activationKey);
            ProductTitle = ProductStatus?.ProductTitle;
            // FreeActive is the starting point. LicenseWorkflow below may raise it to Plus or
            // Elite.
            updated = License.FreeActive;

            // The activation callout runs in the background and is not awaited. Its outcome does
            // not affect the value returned here.
            Task.Factory.StartNew(() => { Instance.APIHelper.ActivateCallout(_email, _activationKey); });

            bool elite = false, plus = false;
            LicenseWorkflow(_activationKey, _email, ref updated, ref elite, ref plus);
          }
          else
          {
            // Known activation error codes are mapped first. The connectivity check runs only for
            // other codes, so a "no_internet" answer means the error code was unrecognised.
            if (Aa.ErrCode == 124)
              return "activation_key_already_used";
            if (Aa.ErrCode == 121)
              return "activation_key_disabled";
            if (Aa.ErrCode == 101)
              return "activation_key_not_found";
            if (!Instance.CommonHelper.CheckForInternetConnection())
              return "no_internet";
            return "error_activating_app";
          }
        }
        else
        {
          // Upgrades from an active tier need the network, so they stop early when the connection
          // check fails.
          if (!Instance.CommonHelper.CheckForInternetConnection())
            return "no_internet";

          // For a FreeActive user the key must grant Elite or Plus. Otherwise the call fails with
          // "activation_key_not_found" and nothing is stored.
          if (current == License.FreeActive)
          {
            bool elite = false, plus = false;
            LicenseWorkflow(_activationKey, _email, ref updated, ref elite, ref plus);
            if (!elite && !plus)
              return "activation_key_not_found";
          }
          else if (current == License.PlusActive)
          {
            // A Plus user can only move up to Elite. When Elite is not offered, the method falls
            // through and returns success with updated equal to current.
            if (EliteAvailable)
            {
              Instance.APIHelper.ResellerCallout(_activationKey, _email);
              // IsElite is checked only after a fixed four-second pause that follows
              // ResellerCallout.
              Thread.Sleep(4000);

              bool downgrade;
              if (!IsElite(_activationKey, out downgrade))
                return "activation_key_not_found";

              Instance.RegistryHelper.SaveHKCUKeyValue(ConfigKey.EpochAtEliteActivation,
                DateTime.Now.LocalToEpoch());
              ActivationKey = _activationKey;
              // The current registry key is read into BasicActivationKey before ActivationKey is
              // overwritten. Reading it after the save below would copy the new key instead of the
              // old one.
              BasicActivationKey =
                Instance.RegistryHelper.GetHKCUKeyValue(ConfigKey.ActivationKey)
                  .String();
              Instance.RegistryHelper.SaveHKCUKeyValue(ConfigKey.BasicActivationKey,
                Instance.RegistryHelper.GetHKCUKeyValue(ConfigKey.ActivationKey)
                  .String());
              Instance.RegistryHelper.SaveHKCUKeyValue(ConfigKey.ActivationKey, _activationKey);
              Instance.ConfigHelper.UpdateValueByKey(ConfigKey.ActivationKey, _activationKey);

              updated = License.EliteActive;
            }
          }
        }

        // Setup onboarding starts only when the tier actually changed to a non-Free value and the
        // request came from the welcome screen.
        if (current != updated && updated != License.Free && _source == "welcome")
          Instance.ConfigHelper.UpdateValueByKey(ConfigKey.OnBoardingSteps, "BeginSetup");

        // LicenseType is saved for every successful path, including one that leaves the tier
        // unchanged.
        Instance.RegistryHelper.SaveHKCUKeyValue("LicenseType", updated.String());
        return string.Empty;
      }
      catch (Exception e)
      {
        Instance.LogHelper.Logger.Error(e);
        return "exception";
      }
    }

    /// <summary>
    /// Runs the post-activation upgrade checks. It sets elite and plus through ref, and when either
    /// holds it stores the activation epoch, moves the old key to BasicActivationKey and raises
    /// updated. Exceptions are logged and swallowed, leaving the ref values as they were when the
    /// exception occurred.
    /// </summary>
    private static void LicenseWorkflow(string _activationKey, string _email, ref License updated, ref bool elite,
      ref bool plus)
    {
      try
      {
        Instance.APIHelper.ResellerCallout(_activationKey, _email);
        Thread.Sleep(4000);

        bool downgrade;
        // Elite is checked first. Plus is tried only when Elite fails, so a key that qualifies for
        // both becomes Elite.
        elite = EliteAvailable && IsElite(_activationKey, out downgrade);

        plus = false;

        if (!elite)
        {
          plus = DWSAvailable && IsPlus(_activationKey);

          if (plus)
          {
            Instance.RegistryHelper.SaveHKCUKeyValue(ConfigKey.EpochAtPlusActivation, DateTime.Now.LocalToEpoch());
            ActivationKey = _activationKey;
            // As in LicenseActivate, the old registry key must be read before the ActivationKey
            // save below overwrites it.
            BasicActivationKey =
              Instance.RegistryHelper.GetHKCUKeyValue(ConfigKey.ActivationKey)
                .String();
            Instance.RegistryHelper.SaveHKCUKeyValue(ConfigKey.BasicActivationKey,
              Instance.RegistryHelper.GetHKCUKeyValue(ConfigKey.ActivationKey)
                .String());
            Instance.RegistryHelper.SaveHKCUKeyValue(ConfigKey.ActivationKey, _activationKey);
            Instance.ConfigHelper.UpdateValueByKey(ConfigKey.ActivationKey, _activationKey);
            updated = License.PlusActive;
          }
        }
        else
        {
          Instance.RegistryHelper.SaveHKCUKeyValue(ConfigKey.EpochAtEliteActivation, DateTime.Now.LocalToEpoch());
          ActivationKey = _activationKey;
          BasicActivationKey =
            Instance.RegistryHelper.GetHKCUKeyValue(ConfigKey.ActivationKey)
              .String();
          Instance.RegistryHelper.SaveHKCUKeyValue(ConfigKey.BasicActivationKey,
            Instance.RegistryHelper.GetHKCUKeyValue(ConfigKey.ActivationKey)
              .String());
          Instance.RegistryHelper.SaveHKCUKeyValue(ConfigKey.ActivationKey, _activationKey);
          Instance.ConfigHelper.UpdateValueByKey(ConfigKey.ActivationKey, _activationKey);
          // Only the Elite path sets IsVPNToConsider to "true"; the Plus path leaves it unchanged.
          Instance.ConfigHelper.UpdateValueByKey(ConfigKey.IsVPNToConsider, "true");

          updated = License.EliteActive;
        }
      }
      catch (Exception e)
      {
        Instance.LogHelper.Logger.Error(e);
      }
    }

    /// <summary>
    /// Activates a key for the AntiTrack products. It returns an empty string on success or an
    /// error code. On success it records whether the product is pre-auth, resets the disabled
    /// epoch, and re-evaluates through the product-specific getter, whose result is returned
    /// through updated and saved as LicenseType.
    /// </summary>
    public static string ActivateAntiTrackLicense(string _activationKey, License current, out License updated)
    {
      updated = current;

      try
      {
        var result = Instance.CommonHelper.ActivationKeyValid(_activationKey);

        if (!string.IsNullOrWhiteSpace(result))
          return result;

        if (Aa.AutoActivate(Kc, _activationKey))
        {
          ProductStatus = Aa.GetProductStatus(_activationKey);
          ProductTitle = ProductStatus?.ProductTitle;
          // p_acp keeps the product title so the getters can still test it for "_pa" when the
          // server cannot be reached.
          Instance.RegistryHelper.SaveHKCUKeyValue("p_acp", ProductTitle);

          // Titles that LTContains matches with "_pa" start the pre-auth period: its epoch is set
          // to now and the license epoch to "0". Other titles get the reverse, so exactly one of
          // the two epochs is non-zero.
          if (ProductTitle.LTContains("_pa"))
          {
            Instance.RegistryHelper.SaveHKCUKeyValue(IPMConfig.epochAtPreAuthActivate,
              string.Format("{0}", Convert.ToInt32(DateTime.Now.LocalToEpochNoNull())));
            Instance.ConfigHelper.UpdateValueByKey(IPMConfig.epochAtPreAuthActivate,
              string.Format("{0}", Convert.ToInt32(DateTime.Now.LocalToEpochNoNull())));
            Instance.RegistryHelper.SaveHKCUKeyValue(IPMConfig.epochAtLicenseActivate, "0");
            Instance.ConfigHelper.UpdateValueByKey(IPMConfig.epochAtLicenseActivate, "0");

            // avgpa and p_atlt are stored as "1" for pre-auth and "0" otherwise. The getters test
            // avgpa == "1" to pick the pre-auth branch.
            Instance.RegistryHelper.SaveHKCUKeyValue(IPMConfig.avgpa, "1");
            Instance.RegistryHelper.SaveHKCUKeyValue("p_atlt", "1");
          }
          else
          {
            Instance.RegistryHelper.SaveHKCUKeyValue(IPMConfig.epochAtLicenseActivate,
              string.Format("{0}", Convert.ToInt32(DateTime.Now.LocalToEpochNoNull())));
            Instance.ConfigHelper.UpdateValueByKey(IPMConfig.epochAtLicenseActivate,
              string.Format("{0}", Convert.ToInt32(DateTime.Now.LocalToEpochNoNull())));
            Instance.RegistryHelper.SaveHKCUKeyValue(IPMConfig.epochAtPreAuthActivate, "0");
            Instance.ConfigHelper.UpdateValueByKey(IPMConfig.epochAtPreAuthActivate, "0");

            Instance.RegistryHelper.SaveHKCUKeyValue(IPMConfig.avgpa, "0");
            Instance.RegistryHelper.SaveHKCUKeyValue("p_atlt", "0");
          }

          Instance.RegistryHelper.SaveHKCUKeyValue(ConfigKey.ActivationKey, _activationKey);
          Instance.ConfigHelper.UpdateValueByKey(ConfigKey.ActivationKey, _activationKey);
          // The disabled epoch is reset to "0", which the getters read as "never disabled".
          Instance.RegistryHelper.SaveHKCUKeyValue(IPMConfig.epochAtLicenseDisabled, "0");
          Instance.ConfigHelper.UpdateValueByKey(IPMConfig.epochAtLicenseDisabled, "0");
          Instance.ConfigHelper.UpdateValueByKey(ConfigKey.HasSeenHowTo, "true");
          ActivationKey = _activationKey;

          // Despite the name, this is a formatted local timestamp such as "03/15/2024
          // 14:05:09:+01:00", not an epoch number.
          var epochAtLastPopupValueFromReg = DateTime.Now.ToString("MM/dd/yyyy HH:mm:ss:zzz");

          if (Instance.Product == Products.Antitrack)
            Instance.RegistryHelper.SaveHKCUKeyValue("VelrarenIDProtection", epochAtLastPopupValueFromReg);
          else if (Instance.Product == Products.AntitrackMidalin)
            Instance.RegistryHelper.SaveHKCUKeyValue("AVGIDProtection", epochAtLastPopupValueFromReg);

          // A GUID is created only when none is stored, so reactivating keeps the existing one.
          if (Instance.RegistryHelper.GetHKCUKeyValue(ConfigKey.GUID)
            .String()
            .NullOrWhitespace())
            Instance.RegistryHelper.SaveHKCUKeyValue(ConfigKey.GUID,
              Instance.CommonHelper.GetRandomString());

          Instance.ConfigHelper.UpdateEpochData();

          if (Instance.Product == Products.Antitrack)
            updated = GetAntiTrackLicense();
          else
            updated = GetMIDALINAntiTrackLicense();
        }
        else
        {
          if (Aa.ErrCode == 124)
            return "activation_key_already_used";
          if (Aa.ErrCode == 121)
            return "activation_key_disabled";
          if (Aa.ErrCode == 101)
            return "activation_key_not_found";
          if (!Instance.CommonHelper.CheckForInternetConnection())
            return "no_internet";
          // Unmapped failures return the raw error text and code. For example, ErrStr "abc" with
          // ErrCode 7 gives "errStr~abc_errCode~7".
          return
            $"errStr~{Aa.ErrStr}_errCode~{Aa.ErrCode}";
        }

        Instance.RegistryHelper.SaveHKCUKeyValue("LicenseType", updated.String());
        return string.Empty;
      }
      catch (Exception ex)
      {
        Instance.LogHelper.Logger.Error(ex, "ActivateAntiTrackLicense");
        return "exception";
      }
    }

    /// <summary>
    /// Works out the MIDALIN AntiTrack tier from the product status and four stored epochs:
    /// install, license activation, pre-auth activation and license disabled. Missing epochs are
    /// filled from the install epoch. It then writes p_atlex (days left, or negative days since
    /// disable), p_tos and p_atlst. The offline branch of the next call reads p_atlst and p_tos
    /// back.
    /// </summary>
    public static License GetMIDALINAntiTrackLicense()
    {
      // InvalidLicense is returned when the outer try fails before any branch assigns a result.
      var license = License.InvalidLicense;

      ProductStatus = new Ekasrv.Server.GetProductStatusRes();

      try
      {
        var daysLeft = 0;
        var p_atlex = 0;

        var upgradeRequired = false;
        var isPreAuthPeriod = false;
        var productTitle = string.Empty;

        // networkAvailable is the negation of the connection check, so it is true when
        // CheckForInternetConnection reports no connection. The cached-title checks below depend
        // on that meaning.
        var networkAvailable = !Instance.CommonHelper.CheckForInternetConnection();

        var networkTime = Instance.CommonHelper.GetNetworkTime();

        var hasSeenHowTo = false;
        bool.TryParse(
          Instance.ConfigHelper.GetValue(ConfigKey.HasSeenHowTo)
            ?.String(),
          out hasSeenHowTo);

        HasSeenHowTo = hasSeenHowTo;

        var reg = Instance.RegistryHelper;

        var eInstallStr = reg.GetHKCUKeyValue(IPMConfig.epochAtInstall)
          .LTString();
        var eLicenseActivateStr = Convert.ToString(reg.GetHKCUKeyValue(IPMConfig.epochAtLicenseActivate))
          .LTString();
        var ePreAuthActivateStr = Convert.ToString(reg.GetHKCUKeyValue(IPMConfig.epochAtPreAuthActivate))
          .LTString();
        var eLicenseDisabledStr = Convert.ToString(reg.GetHKCUKeyValue(IPMConfig.epochAtLicenseDisabled))
          .LTString();

        double eInstallDbl = 0;
        double eLicenseActivateDbl = 0;
        double ePreAuthActivateDbl = 0;
        double eLicenseDisabledDbl = 0;

        int eInstallInt = 0;
        int eLicenseActivateInt = 0;
        int ePreAuthActivateInt = 0;
        int eLicenseDisabledInt = 0;
        var eInstallDcml = 0m;
        var eLicenseActivateDcml = 0m;
        var ePreAuthActivateDcml = 0m;
        var eLicenseDisabledDcml = 0m;

        // A failed parse leaves 0. The double form drives the date arithmetic and the int form
        // drives the status decisions.
        double.TryParse(eInstallStr, out eInstallDbl);
        double.TryParse(eLicenseActivateStr, out eLicenseActivateDbl);
        double.TryParse(ePreAuthActivateStr, out ePreAuthActivateDbl);
        double.TryParse(eLicenseDisabledStr, out eLicenseDisabledDbl);

        decimal.TryParse(eInstallStr, out eInstallDcml);
        decimal.TryParse(eLicenseActivateStr, out eLicenseActivateDcml);
        decimal.TryParse(ePreAuthActivateStr, out ePreAuthActivateDcml);
        decimal.TryParse(eLicenseDisabledStr, out eLicenseDisabledDcml);

        // decimal.ToInt32 truncates any fraction. An epoch outside the Int32 range throws
        // OverflowException into the outer catch, which skips all registry writes.
        eInstallInt = decimal.ToInt32(eInstallDcml);
        eLicenseActivateInt = decimal.ToInt32(eLicenseActivateDcml);
        ePreAuthActivateInt = decimal.ToInt32(ePreAuthActivateDcml);
        eLicenseDisabledInt = decimal.ToInt32(eLicenseDisabledDcml);

        Instance.LogHelper.Logger.Info(
          $"eInstallStr-{eInstallStr} & eLicenseActivateStr-{eLicenseActivateStr} & ePreAuthActivateStr-{ePreAuthActivateStr} & eLicenseDisabledStr-{eLicenseDisabledStr}");
        Instance.LogHelper.Logger.Info(
          $"eInstallDbl-{eInstallDbl} & eLicenseActivateDbl-{eLicenseActivateDbl} & ePreAuthActivateDbl-{ePreAuthActivateDbl} & eLicenseDisabledDbl-{eLicenseDisabledDbl}");
        Instance.LogHelper.Logger.Info(
          $"eInstallDcml-{eInstallDcml} & eLicenseActivateDcml-{eLicenseActivateDcml} & ePreAuthActivateDcml-{ePreAuthActivateDcml} & eLicenseDisabledDcml-{eLicenseDisabledDcml}");
        Instance.LogHelper.Logger.Info(
          $"eInstallInt-{eInstallInt} & eLicenseActivateInt-{eLicenseActivateInt} & ePreAuthActivateInt-{ePreAuthActivateInt} & eLicenseDisabledInt-{eLicenseDisabledInt}");

        try
        {
          upgradeRequired = true;
          try
          {
            ProductStatus = Aa.GetProductStatus(ActivationKey);
            // Error codes 0 and 101 both leave upgradeRequired true. Any other code, including
            // 121, makes it false.
            upgradeRequired =
              ProductStatus?.ErrorCode == 0 || ProductStatus?.ErrorCode == 101 ? true : false;
            ProductTitle = ProductStatus?.ProductTitle;

            // The title is stored only when non-blank, so an empty reply does not erase the cached
            // title in p_acp.
            if (!string.IsNullOrWhiteSpace(ProductTitle))
              reg.SaveHKCUKeyValue("p_acp", ProductTitle.String());
          }
          catch (Exception exx)
          {
            // Offline fallback: the previous run's p_atlst and p_tos decide. License types 2, 4
            // and 6, or validation status 3, mean no upgrade. The cached title goes into the local
            // productTitle, not the static ProductTitle, which is cleared.
            ProductTitle = string.Empty;
            Instance.LogHelper.Logger.Warn(exx, "GetLicenseVersion-GetProductStatus");
            var LicenseType =
              Convert.ToString(Instance.RegistryHelper.GetHKCUKeyValue("p_atlst"))
                ?.ToLower()
                ?.Trim();
            var ValidationStatus =
              Convert.ToString(Instance.RegistryHelper.GetHKCUKeyValue("p_tos"))
                ?.ToLower()
                ?.Trim();

            upgradeRequired =
              !(LicenseType == "2" || LicenseType == "4" || LicenseType == "6" || ValidationStatus == "3");

            productTitle = Instance.RegistryHelper.GetHKCUKeyValue("p_acp")
              .String();
          }

          // After a failed lookup this reads the empty response created at the start of the
          // method.
          LicenseDisabled = ProductStatus.ErrorCode == 121;
          Instance.LogHelper.Logger.Info($"Kc.IsRegistered() - {Kc.IsRegistered()}");
          Instance.LogHelper.Logger.Info($"ProductStatus?.ErrorCode - {ProductStatus?.ErrorCode}");
          Instance.LogHelper.Logger.Info("ActivationKey - " + (ActivationKey.NullOrWhitespace() ? "empty" : "present"));
          Instance.LogHelper.Logger.Info("ProductTitle - " + ProductTitle);
          // Paid branch: a registered key, a live status of 0 and a non-blank ActivationKey. It
          // yields FreeActive and computes p_atlex from the pre-auth or license epoch.
          if (Kc.IsRegistered() && upgradeRequired && ProductStatus?.ErrorCode == 0 &&
              !ActivationKey.NullOrWhitespace())
          {
            // A title counts as pre-auth when the live title matches "_pa", or when the connection
            // check failed and the cached p_acp title matches.
            if (ProductTitle.LTContains("_pa") ||
                (networkAvailable && productTitle.LTContains("_pa")))
            {
              Instance.LogHelper.Logger.Info("Checkpoint #1");
              // A missing or "0" pre-auth epoch is filled from the install epoch, and the disabled
              // epoch is reset, so later steps have a start date to count from.
              if (string.IsNullOrWhiteSpace(ePreAuthActivateStr) || ePreAuthActivateStr == "0")
              {
                Instance.LogHelper.Logger.Info("Checkpoint #2");
                reg.SaveHKCUKeyValue(IPMConfig.epochAtPreAuthActivate, eInstallStr ?? "");
                ePreAuthActivateStr = eInstallStr;
                ePreAuthActivateInt = eInstallInt;
                ePreAuthActivateDbl = eInstallDbl;

                reg.SaveHKCUKeyValue(IPMConfig.avgpa, "1");
                reg.SaveHKCUKeyValue(IPMConfig.epochAtLicenseDisabled, "0");

                eLicenseDisabledDbl = 0;
                eLicenseDisabledDcml = 0;
                eLicenseDisabledInt = 0;
                eLicenseDisabledStr = "0";
              }

              var localDate = new DateTime(1970, 1, 1);
              var preAuthActivateDate = localDate.AddSeconds(ePreAuthActivateDbl);
              var dtLocal = DateTime.SpecifyKind(preAuthActivateDate, DateTimeKind.Utc)
                .ToLocalTime();
              // Once a month has passed since pre-auth and no license epoch is stored, the license
              // epoch is written as pre-auth plus one month. For example, pre-auth 40 days ago
              // gives a license start about 10 days ago. A stored "0" is not empty, so it does not
              // trigger this step.
              if (dtLocal.AddMonths(1) < DateTime.Now &&
                  string.IsNullOrWhiteSpace(
                    Convert.ToString(reg.GetHKCUKeyValue(IPMConfig.epochAtLicenseActivate))))
              {
                Instance.LogHelper.Logger.Info("Checkpoint #3");
                // The unconverted preAuthActivateDate is used here, so the stored value stays in
                // UTC epoch seconds.
                var dateForLicActivate = preAuthActivateDate.AddMonths(1) - new DateTime(1970, 1, 1);
                var iLicenseActivateEpoch = dateForLicActivate.TotalSeconds;

                reg.SaveHKCUKeyValue(IPMConfig.epochAtLicenseActivate,
                  string.Format("{0}", iLicenseActivateEpoch));
                Instance.ConfigHelper.UpdateValueByKey(IPMConfig.epochAtLicenseActivate,
                  string.Format("{0}", iLicenseActivateEpoch));
                // The local copies are updated as well, so the later branches in this call see the
                // new license epoch.
                eLicenseActivateDbl = iLicenseActivateEpoch;
                eLicenseActivateStr =
                  iLicenseActivateEpoch
                    .String();
                decimal.TryParse(eLicenseActivateStr, out eLicenseActivateDcml);
                eLicenseActivateInt = decimal.ToInt32(eLicenseActivateDcml);

                reg.SaveHKCUKeyValue(IPMConfig.avgpa, "0");
              }
            }
            else
            {
              Instance.LogHelper.Logger.Info("Checkpoint #4");
              // For a standard title, a missing or "0" license epoch is filled from the install
              // epoch, and the pre-auth marker and disabled epoch are cleared.
              if (string.IsNullOrWhiteSpace(eLicenseActivateStr) || eLicenseActivateStr == "0")
              {
                Instance.LogHelper.Logger.Info("Checkpoint #5");
                reg.SaveHKCUKeyValue(IPMConfig.epochAtLicenseActivate, eInstallStr ?? "");
                eLicenseActivateDbl = eInstallDbl;
                eLicenseActivateStr = eInstallStr;
                eLicenseActivateDcml = eInstallDcml;
                eLicenseActivateInt = eInstallInt;

                reg.SaveHKCUKeyValue(IPMConfig.avgpa, "0");
                reg.SaveHKCUKeyValue(IPMConfig.epochAtLicenseDisabled, "0");

                eLicenseDisabledDbl = 0;
                eLicenseDisabledDcml = 0;
                eLicenseDisabledInt = 0;
                eLicenseDisabledStr = "0";
              }
            }

            license = License.FreeActive;
            Instance.RegistryHelper.SaveHKCUKeyValue(ConfigKey.epochAtLicenseDisabled, "0");
            Instance.ConfigHelper.UpdateValueByKey(ConfigKey.epochAtLicenseDisabled, "0");

            if (ProductTitle.LTContains("_pa") ||
                (networkAvailable && productTitle.LTContains("_pa")))
            {
              Instance.LogHelper.Logger.Info("Checkpoint #6");
              var preAuthActivateDate = new DateTime(1970, 1, 1).AddSeconds(ePreAuthActivateDbl);
              var preAuthActivateLocal = DateTime
                .SpecifyKind(preAuthActivateDate, DateTimeKind.Utc)
                .ToLocalTime();
              var dtLocal = preAuthActivateLocal.AddMonths(1);

              // Once pre-auth plus one month and one day lies before network time, the key counts
              // as a full license. p_atlex becomes the days to the end of the N-year term. For
              // example, pre-auth 40 days ago with a "2yr" title gives roughly 730 - 10 = 720.
              if (dtLocal.AddDays(1) < networkTime)
              {
                Instance.LogHelper.Logger.Info("Checkpoint #7");
                var licenseActivateAfterOneMonth = preAuthActivateDate.AddMonths(1);
                var dateForLicActivate = licenseActivateAfterOneMonth - new DateTime(1970, 1, 1);
                var iLicenseActivateEpoch = (int) dateForLicActivate.TotalSeconds;

                reg.SaveHKCUKeyValue(IPMConfig.epochAtLicenseActivate,
                  string.Format("{0}", iLicenseActivateEpoch));
                eLicenseActivateStr =
                  iLicenseActivateEpoch
                    .String();
                eLicenseActivateDbl = iLicenseActivateEpoch;
                eLicenseActivateDcml = iLicenseActivateEpoch;
                eLicenseActivateInt = iLicenseActivateEpoch;

                reg.SaveHKCUKeyValue(IPMConfig.avgpa, "0");
                Instance.RegistryHelper.SaveHKCUKeyValue("p_atlt", "0");

                var yearCount = GetYearCountFromProduct(ProductTitle);

                var dateFor1or2yrsAfter = licenseActivateAfterOneMonth.AddYears(yearCount) - networkTime;
                p_atlex = (int) Math.Round(dateFor1or2yrsAfter.TotalDays);
              }
              else
              {
                Instance.LogHelper.Logger.Info("Checkpoint #8");
                // Still within the pre-auth month: isPreAuthPeriod makes the mapping below report
                // license type 1, and p_atlex counts down to the month's end. For example,
                // pre-auth 10 days ago in a 30-day month gives 20.
                isPreAuthPeriod = true;

                Instance.RegistryHelper.SaveHKCUKeyValue("p_atlt", "1");

                reg.SaveHKCUKeyValue(IPMConfig.avgpa, "1");

                var dateAfter1Month = preAuthActivateLocal.AddMonths(1) - networkTime;

                p_atlex = (int) Math.Round(dateAfter1Month.TotalDays);
              }
            }
            else
            {
              Instance.LogHelper.Logger.Info("Checkpoint #9");
              // Standard license: p_atlex is the days from now to license epoch plus the year
              // count taken from the title, rounded.
              var year = GetYearCountFromProduct(ProductTitle);
              Instance.LogHelper.Logger.Info($@"year - GetYearCountFromProduct - {year}");
              var localDate1 = DateTime
                .SpecifyKind(new DateTime(1970, 1, 1).AddSeconds(eLicenseActivateDbl), DateTimeKind.Utc)
                .ToLocalTime();
              var dateFor1or2yrsAfter = localDate1.AddYears(year) - networkTime;

              p_atlex = (int) Math.Round(dateFor1or2yrsAfter.TotalDays);
              Instance.LogHelper.Logger.Info($@"p_atlex - GetYearCountFromProduct - {p_atlex}");
            }
          }
          else if (!HasSeenHowTo && ProductStatus?.ErrorCode != 121 &&
                   !(eInstallInt.EpochToLocalNoNull().AddMonths(1) < networkTime))
          {
            Instance.LogHelper.Logger.Info("Checkpoint #17");
            license = License.InvalidLicense;
          }
          else
          {
            Instance.LogHelper.Logger.Info("Checkpoint #10");
            var isPreAuthProductTitle = false;
            // A key exists but neither epoch value is present at all (null, not "0"). The install
            // epoch is copied into whichever epoch the cached title implies.
            if (!string.IsNullOrWhiteSpace(ActivationKey) && ActivationKey != "null" &&
                reg.GetHKCUKeyValue(IPMConfig.epochAtPreAuthActivate) == null &&
                reg.GetHKCUKeyValue(IPMConfig.epochAtLicenseActivate) == null)
            {
              Instance.LogHelper.Logger.Info("Checkpoint #11");

              isPreAuthProductTitle = Convert.ToString(reg.GetHKCUKeyValue("p_acp"))?.ToLower()?.Trim()
                ?.Contains("_pa") == true;
              reg.SaveHKCUKeyValue(isPreAuthProductTitle ? IPMConfig.epochAtPreAuthActivate : IPMConfig.epochAtLicenseActivate,
                eInstallStr ?? "");

              if (isPreAuthProductTitle)
              {
                Instance.LogHelper.Logger.Info("Checkpoint #12");
                reg.SaveHKCUKeyValue(IPMConfig.avgpa, "1");
                ePreAuthActivateStr = eInstallStr;
                ePreAuthActivateInt = eInstallInt;
                ePreAuthActivateDbl = eInstallDbl;
              }
              else
              {
                Instance.LogHelper.Logger.Info("Checkpoint #13");
                eLicenseActivateStr = eInstallStr;
                eLicenseActivateInt = eInstallInt;
                eLicenseActivateDbl = eInstallDbl;
              }
            }

            // The first time error 121 is seen with a stored disabled epoch of "0", network time
            // is stamped as the disable moment. An empty stored value does not match "0" and gets
            // no stamp.
            if (ProductStatus?.ErrorCode == 121 && eLicenseDisabledStr == "0")
            {
              Instance.LogHelper.Logger.Info("Checkpoint #14");
              eLicenseDisabledDbl = networkTime.LocalToEpochNoNull();
              eLicenseDisabledStr = Convert.ToString(eLicenseDisabledDbl);
              decimal.TryParse(eLicenseDisabledStr, out eLicenseDisabledDcml);
              eLicenseDisabledInt = decimal.ToInt32(eLicenseDisabledDcml);

              reg.SaveHKCUKeyValue(IPMConfig.epochAtLicenseDisabled,
                string.Format("{0}", eLicenseDisabledInt));
            }

            reg.SaveHKCUKeyValue("p_atlt", "0");
            // Pre-auth trial: the days left run to pre-auth plus one month, and are zeroed when
            // the key is disabled or no upgrade is possible.
            if (Convert.ToString(reg.GetHKCUKeyValue(IPMConfig.avgpa))
                  ?.Trim() == "1" ||
                Convert.ToString(reg.GetHKCUKeyValue("p_acp"))?.ToLower()?.Trim()
                  ?.Contains("_pa") == true)
            {
              Instance.LogHelper.Logger.Info("Checkpoint #15");
              double.TryParse(Convert.ToString(reg.GetHKCUKeyValue(IPMConfig.epochAtPreAuthActivate)),
                out var preAuthActivateEpoch);

              var dtForCalc = DateTime.SpecifyKind(
                  new DateTime(1970, 1, 1).AddSeconds(Convert.ToInt64(preAuthActivateEpoch)),
                  DateTimeKind.Utc)
                .ToLocalTime()
                .AddMonths(1) - networkTime;
              daysLeft = (int) Math.Round(dtForCalc.TotalDays);
              daysLeft = LicenseDisabled || !upgradeRequired ? 0 : daysLeft;
            }
            else
            {
              Instance.LogHelper.Logger.Info("Checkpoint #16");
              // Freemium trial: the days left run to install plus one month, rounded up. For
              // example, 19.2 days remaining gives 20. Without a freemium flag, or when disabled,
              // the value stays 0.
              var installDate = GetVerifiedInstallDate();

              if (Convert.ToString(reg.GetHKCUKeyValue("isFreemiumAvailable"))?.ToLower()?.Trim() == "true" &&
                  !LicenseDisabled && upgradeRequired)
              {
                var dateDiff = installDate.AddMonths(1) - networkTime;
                daysLeft = (int) Math.Ceiling(dateDiff.TotalDays);
              }
              else if (daysLeft > 0)
              {
                daysLeft = 0;
              }
            }

            p_atlex = daysLeft;

            productTitle = Convert.ToString(reg.GetHKCUKeyValue("p_acp"));

            // Pre-auth users get FreeActiveValid unless disabled or past upgrade. Other users need
            // positive days left and no disable.
            license = Convert.ToString(reg.GetHKCUKeyValue(IPMConfig.avgpa))
              ?.Trim() == "1" ||
              productTitle?.ToLower()?.Trim()
                ?.Contains("_pa") == true
              ? (LicenseDisabled || !upgradeRequired ? License.Free : License.FreeActiveValid)
              : (daysLeft <= 0 || LicenseDisabled ? License.Free : License.FreeActiveValid);

            DaysLeft = daysLeft;
          }
        }
        catch (Exception e)
        {
          // An inner failure yields InvalidLicense, but the registry status writes below still
          // run.
          Instance.LogHelper.Logger.Warn(e, "MIDALINHelper -> GetMIDALINAntiTrackLicense-Inner");
          license = License.InvalidLicense;
        }

        if (reg != null)
        {
          int validationStatus = 0;
          int licenseType = 1;

          // p_atlex is saved before the mapping. The 2/4/6 branch below may overwrite it with a
          // negative value.
          reg.SaveHKCUKeyValue("p_atlex", p_atlex.String());
          Instance.LogHelper.Logger.Info($"Reg != null p_atlex - {p_atlex}");
          Instance.LogHelper.Logger.Info($"Reg != null license - {license.String()}");

          // Maps the tier to the (validationStatus, licenseType) pair stored as p_tos and p_atlst.
          // InvalidLicense gives (1,0), FreeActiveValid (1,1), FreeActive (2,1) during pre-auth
          // and (2,3) otherwise, and Free depends on the stored key and epochs.
          switch (license)
          {
            case License.InvalidLicense:
              validationStatus = 1;
              licenseType = 0;
              break;
            case License.Free:
              // Free with no stored key: licenseType 2 when freemium is available, otherwise 0,
              // both with status 1.
              if (reg.GetHKCUKeyValue(ConfigKey.ActivationKey)
                .String()
                .NullOrWhitespace())
              {
                if (Convert.ToString(reg.GetHKCUKeyValue("isFreemiumAvailable"))?.ToLower() ==
                    "true")
                {
                  licenseType = 2;
                  validationStatus = 1;
                }
                else
                {
                  licenseType = 0;
                  validationStatus = 1;
                }
              }
              else if (reg.GetHKCUKeyValue(IPMConfig.epochAtLicenseActivate)
                         .String() == "0" || reg.GetHKCUKeyValue(IPMConfig.epochAtLicenseActivate) == null)
              {
                var productTitle1 = Convert.ToString(reg.GetHKCUKeyValue("p_acp"));
                if (!(Convert.ToString(reg.GetHKCUKeyValue(IPMConfig.avgpa)) == "1") && (productTitle1 == null || !productTitle1.ToLower().Trim().Contains("_pa")))
                {
                  if (Convert.ToString(reg.GetHKCUKeyValue("isFreemiumAvailable"))?.ToLower() ==
                      "true")
                  {
                    licenseType = 2;
                    validationStatus = 1;
                  }
                  else
                  {
                    licenseType = 0;
                    validationStatus = 1;
                  }
                }
                else
                {
                  licenseType = 2;
                  validationStatus = 3;
                }
              }
              else
              {
                // A key with a license epoch, disabled either online (121) or by a stored disabled
                // epoch while the connection check fails. Within 60 days of activation this gives
                // type 6 with status 1, later type 4 with status 3. Not disabled also gives type 4
                // with status 3.
                if (ProductStatus?.ErrorCode == 121 || (networkAvailable && eLicenseDisabledInt > 0))
                {
                  if (!LicenseDisabled && networkAvailable && eLicenseDisabledInt > 0)
                    LicenseDisabled = true;

                  // Convert.ToInt64 throws on a non-numeric stored value, which sends the method
                  // to the outer catch before p_tos and p_atlst are written.
                  var iLicenseActivate =
                    Convert.ToInt64(
                      reg.GetHKCUKeyValue(IPMConfig.epochAtLicenseActivate));
                  var dtDateFor60daysAfterFromActivateMIDALIN =
                    DateTime.SpecifyKind(new DateTime(1970, 1, 1).AddSeconds(Convert.ToInt64(iLicenseActivate)),
                        DateTimeKind.Utc)
                      .ToLocalTime();

                  if (dtDateFor60daysAfterFromActivateMIDALIN.AddDays(60) >
                      networkTime)
                  {
                    licenseType = 6;
                    validationStatus = 1;
                  }
                  else
                  {
                    validationStatus = 3;
                    licenseType = 4;
                  }
                }
                else
                {
                  validationStatus = 3;
                  licenseType = 4;
                }
              }

              break;
            case License.FreeActiveValid:
              validationStatus = 1;
              licenseType = 1;
              break;
            case License.FreeActive:
              validationStatus = 2;
              licenseType = isPreAuthPeriod
                ? 1
                : 3;
              break;
          }

          // For types 2, 4 and 6, p_atlex becomes minus the whole days since the disable epoch.
          // For example, 5.7 days gives -5. With no disable epoch it becomes 0 and is not saved
          // again.
          switch (licenseType)
          {
            case 2:
            case 4:
            case 6:
              Instance.LogHelper.Logger.Info("Checkpoint #3101-1");
              double.TryParse(
                Convert.ToString(reg.GetHKCUKeyValue(IPMConfig.epochAtLicenseDisabled)),
                out var epochAtLicenseDisabledDbl);

              if (reg.GetHKCUKeyValue(IPMConfig.epochAtLicenseDisabled)
                    .String()
                    .NullOrWhitespace() ||
                  reg.GetHKCUKeyValue(IPMConfig.epochAtLicenseDisabled)
                    ?.ToString() == "0")
              {
                p_atlex = 0;
              }
              else
              {
                Instance.LogHelper.Logger.Info("Checkpoint #3101-2");
                var dtLocal = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc)
                  .AddSeconds(epochAtLicenseDisabledDbl).ToLocalTime();
                var dtFor60daysAfterFromActivate = networkTime - dtLocal;
                p_atlex = -(int) dtFor60daysAfterFromActivate.TotalDays;

                reg.SaveHKCUKeyValue("p_atlex", string.Format("{0}", p_atlex));
              }

              break;
            default:
              break;
          }

          // A missing HKLM InstallDate forces validation status 0, whatever the tier.
          if (reg.GetHKLMKeyValue("InstallDate") == null)
          {
            validationStatus = 0;
          }

          reg.SaveHKCUKeyValue("p_tos", string.Format("{0}", validationStatus));
          reg.SaveHKCUKeyValue("p_atlst", string.Format("{0}", licenseType));
        }
      }
      catch (Exception ex)
      {
        // An outer failure skips all the p_tos and p_atlst writes and returns the license value
        // reached so far.
        Instance.LogHelper.Logger.Error(ex, "MIDALINHelper -> GetMIDALINAntiTrackLicense");
      }

      return license;
    }

    /// <summary>
    /// Works out the AntiTrack tier. A registered key with live status 0 gives FreeActive and
    /// starts a background refresh of p_atlex. Otherwise a trial counted from the install date
    /// gives FreeActiveValid or Free, or the result is InvalidLicense. It then persists p_tos and
    /// p_atlst with the same codes the MIDALIN getter uses.
    /// </summary>
    public static License GetAntiTrackLicense()
    {
      var license = License.InvalidLicense;

      ProductStatus = new Ekasrv.Server.GetProductStatusRes();

      var hasSeenHowTo = false;
      bool.TryParse(
        Instance.ConfigHelper.GetValue(ConfigKey.HasSeenHowTo)
          ?.String(),
        out hasSeenHowTo);

      HasSeenHowTo = hasSeenHowTo;

      try
      {
        var daysLeft = 0;
        var p_atlex = 0;

        var upgradeRequired = false;

        try
        {
          upgradeRequired = true;
          try
          {
            ProductStatus = Aa.GetProductStatus(ActivationKey);
            // Unlike the MIDALIN getter, only error code 0 counts here; 101 also sets
            // upgradeRequired to false.
            upgradeRequired = ProductStatus?.ErrorCode == 0;
          }
          catch (Exception)
          {
            // Offline fallback: the same p_atlst/p_tos rule as the MIDALIN getter.
            var LicenseType =
              Convert.ToString(Instance.RegistryHelper.GetHKCUKeyValue("p_atlst"))
                ?.ToLower()
                ?.Trim();
            var ValidationStatus =
              Convert.ToString(Instance.RegistryHelper.GetHKCUKeyValue("p_tos"))
                ?.ToLower()
                ?.Trim();

            upgradeRequired =
              !(LicenseType == "2" || LicenseType == "4" || LicenseType == "6" || ValidationStatus == "3");
          }

          // A missing registry disabled epoch is restored from config. When config is empty too,
          // the current time is written to both, so later reads find a value.
          if (string.IsNullOrWhiteSpace(
            Instance.RegistryHelper.GetHKCUKeyValue(IPMConfig.epochAtLicenseDisabled)
              .String()))
          {
            var epochAtLicenseDisabled =
              Instance.ConfigHelper.GetValue(IPMConfig.epochAtLicenseDisabled)
                .String();
            if (epochAtLicenseDisabled.NullOrWhitespace())
            {
              Instance.RegistryHelper.SaveHKCUKeyValue(IPMConfig.epochAtLicenseDisabled,
                string.Format("{0}", DateTime.Now.LocalToEpochNoNull()
                  .ToInt()));
              Instance.ConfigHelper.UpdateValueByKey(IPMConfig.epochAtLicenseDisabled,
                string.Format("{0}", DateTime.Now.LocalToEpochNoNull()
                  .ToInt()));
            }
            else
              Instance.RegistryHelper.SaveHKCUKeyValue(IPMConfig.epochAtLicenseDisabled,
                epochAtLicenseDisabled ?? "");
          }

          LicenseDisabled = ProductStatus?.ErrorCode == 121;
          ProductTitle = ProductStatus?.ProductTitle;

          // The literal text "null", in any case, is rejected like a blank key.
          if (Kc.IsRegistered() && upgradeRequired && ProductStatus?.ErrorCode == 0 &&
              !string.IsNullOrWhiteSpace(ActivationKey) &&
              ActivationKey.ToLower() != "null")
          {
            license = License.FreeActive;
            var licenseTypeCurrent =
              Instance.RegistryHelper.GetHKCUKeyValue(ConfigKey.LicenseType)
                .String();
            // LicenseType is written only when it changed, avoiding a registry write on every
            // call.
            if (license.ToString() != licenseTypeCurrent)
              Instance.RegistryHelper.SaveHKCUKeyValue(ConfigKey.LicenseType, license);

            // Runs in the background and is not awaited. It overwrites the shared ProductStatus
            // and ProductTitle and writes p_atlex at an unknown later time.
            Task.Factory.StartNew(() => { UpdateValidProductTitleStatus(ActivationKey, License.FreeActive); });
          }
          else if (HasSeenHowTo ||
                   ProductStatus
                     .ErrorCode == 121)
          {
            if (Convert.ToString(Instance.RegistryHelper.GetHKCUKeyValue("isFreemiumAvailable"))
                  ?.ToLower()
                  ?.Trim() == "true" ||
                ProductStatus?.ErrorCode == 121)
            {
              // The first 121 seen with a stored epoch of "0" stamps the current time as the
              // disable moment in registry and config.
              if (ProductStatus?.ErrorCode == 121 &&
                  Instance.RegistryHelper.GetHKCUKeyValue(IPMConfig.epochAtLicenseDisabled)
                    .String() == "0")
              {
                Instance.RegistryHelper.SaveHKCUKeyValue(IPMConfig.epochAtLicenseDisabled,
                  DateTime.Now.LocalToEpochNoNull()
                    .ToInt()
                    .String() ?? "");
                Instance.ConfigHelper.UpdateValueByKey(IPMConfig.epochAtLicenseDisabled,
                  string.Format("{0}", DateTime.Now.LocalToEpochNoNull()
                    .ToInt()));
              }

              var installDate = GetVerifiedInstallDate();

              // MIDALIN counts one calendar month from install, other products exactly 30 days. An
              // install 10 days before a 31-day month's end ends one day later under the first
              // rule.
              if (Instance.Product == Products.AntitrackMidalin)
              {
                var dateFor30daysAfterThe28th =
                  installDate.AddMonths(1) - Instance.CommonHelper.GetNetworkTime();
                daysLeft = (int) Math.Ceiling(dateFor30daysAfterThe28th.TotalDays);
              }
              else
              {
                var localExpirationDate =
                  installDate.AddDays(30) - Instance.CommonHelper.GetNetworkTime();
                daysLeft = (int) Math.Ceiling(localExpirationDate.TotalDays);
              }

              // Only an explicit "false" freemium flag zeroes the days; a missing flag leaves the
              // computed value.
              if (Instance.RegistryHelper.GetHKCUKeyValue("isFreemiumAvailable")
                  ?.ToString()
                  ?.ToLower()
                  ?.Trim() ==
                  "false"
                  && daysLeft > 0)
                daysLeft = 0;

              // FreeActiveValid requires positive days left and no disable.
              license = daysLeft > 0 && !(ProductStatus?.ErrorCode == 121)
                ? License.FreeActiveValid
                : License.Free;

              daysLeft = (ProductStatus?.ErrorCode == 121) && daysLeft > 0 ? 0 : daysLeft;
              p_atlex = daysLeft;
            }
            else
            {
              license = License.InvalidLicense;
            }
          }
          else
          {
            license = License.InvalidLicense;
          }
        }
        catch (Exception e)
        {
          Instance.LogHelper.Logger.Error(e);
          license = License.InvalidLicense;
        }

        int validationStatus = 0;
        int licenseType = 1;

        // For FreeActive, p_atlex and DaysLeft are left to the background refresh started above.
        if (license != License.FreeActive)
        {
          Instance.RegistryHelper.SaveHKCUKeyValue("p_atlex", string.Format("{0}", p_atlex));
          DaysLeft = daysLeft;
        }

        switch (license)
        {
          case License.InvalidLicense:
            validationStatus = 1;
            licenseType = 0;
            break;
          case License.Free:
            // Free with a stored key or license epoch takes its codes from the activation age.
            // Free with neither gives type 2 with status 1.
            if (Instance.RegistryHelper.GetHKCUKeyValue(IPMConfig.epochAtLicenseActivate) != null ||
                Instance.RegistryHelper.GetHKCUKeyValue("ActivationKey") != null)
            {
              if (Instance.RegistryHelper.GetHKCUKeyValue(IPMConfig.epochAtLicenseActivate) == null)
              {
                licenseType = 4;
                validationStatus = 3;
              }
              else
              {
                // Counted from activation: under 90 days gives type 2 with status 3, 90 to 120
                // days gives type 6 with status 1, and later gives type 4 with status 3. For
                // example, 100 days gives type 6. Convert.ToInt32 throws on a non-numeric stored
                // value.
                var iLicenseActivate =
                  Convert.ToInt32(Instance.RegistryHelper.GetHKCUKeyValue(IPMConfig.epochAtLicenseActivate));
                var dtLocal1 = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc)
                  .AddSeconds(iLicenseActivate)
                  .ToLocalTime();
                var dtLocal2 = dtLocal1.AddDays(90);

                if (dtLocal2 > DateTime.Now)
                {
                  licenseType = 2;
                  validationStatus = 3;
                }
                else if (dtLocal1.AddDays(120) > DateTime.Now &&
                         dtLocal2 <=
                         DateTime.Now)
                {
                  validationStatus = 1;
                  licenseType = 6;
                }
                else
                {
                  licenseType = 4;
                  validationStatus = 3;
                  var year =
                    GetYearCountFromProduct(
                      Instance.RegistryHelper.GetHKCUKeyValue("p_acp")
                        .String());

                  // For type 4 after 120 days, p_atlex is the days left in the N-year term. The
                  // fraction is truncated, not rounded.
                  var dateFor1or2yrsAfter = dtLocal1.AddYears(year) -
                                            DateTime.Now;
                  p_atlex =
                    (int) dateFor1or2yrsAfter
                      .TotalDays;

                  Instance.RegistryHelper.SaveHKCUKeyValue("p_atlex", string.Format("{0}", p_atlex));
                }
              }
            }
            else
            {
              validationStatus = 1;
              licenseType = 2;
            }

            break;
          case License.FreeActiveValid:
            validationStatus = 1;
            licenseType = 1;
            break;
          case License.FreeActive:
            validationStatus = 2;
            licenseType = 3;
            break;
        }

        switch (licenseType)
        {
          case 2:
          case 4:
          case 6:
            // As in the MIDALIN getter, types 2, 4 and 6 store minus the whole days since the
            // disable epoch, or 0 when it is "0".
            double.TryParse(
              Convert.ToString(Instance.RegistryHelper.GetHKCUKeyValue(IPMConfig.epochAtLicenseDisabled)),
              out var epochAtLicenseDisabledDbl);

            if (Instance.RegistryHelper.GetHKCUKeyValue(IPMConfig.epochAtLicenseDisabled)
                  ?.ToString() == "0")
            {
              p_atlex = 0;
            }
            else
            {
              var dtLocal = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc)
                .AddSeconds(epochAtLicenseDisabledDbl).ToLocalTime();
              var dtFor60daysAfterFromActivate = DateTime.Now - dtLocal;
              p_atlex = -(int) dtFor60daysAfterFromActivate.TotalDays;

              Instance.RegistryHelper.SaveHKCUKeyValue("p_atlex", string.Format("{0}", p_atlex));
            }

            break;
          default:
            break;
        }

        // A missing HKLM InstallDate forces validation status 0.
        if (Instance.RegistryHelper.GetHKLMKeyValue("InstallDate") == null)
        {
          validationStatus = 0;
        }

        Instance.RegistryHelper.SaveHKCUKeyValue("p_tos", string.Format("{0}", validationStatus));
        Instance.RegistryHelper.SaveHKCUKeyValue("p_atlst", string.Format("{0}", licenseType));
      }
      catch (Exception e)
      {
        Instance.LogHelper.Logger.Error(e);
      }

      return license;
    }

    /// <summary>
    /// Re-reads the product status for a key and, for a FreeActive license with a non-blank title,
    /// saves the title and a p_atlex counted from the stored license epoch. The year count comes
    /// from the leading digits of the title's last '_' segment. A failed status call keeps the
    /// empty response, and the method returns the title it found.
    /// </summary>
    private static string UpdateValidProductTitleStatus(string activationKey, License license)
    {
      try
      {
        ProductStatus = new Ekasrv.Server.GetProductStatusRes();
        try
        {
          ProductStatus = Aa.GetProductStatus(activationKey);
        }
        catch (Exception)
        {
          // ignored
        }

        ProductTitle = ProductStatus.ProductTitle;
        if (!string.IsNullOrWhiteSpace(ProductTitle) && license == License.FreeActive)
        {
          Instance.RegistryHelper.SaveHKCUKeyValue("p_acp", ProductTitle);

          var count = 1;
          var str = ProductTitle.Split(new[] {'_'});
          var year = string.Empty;
          if (str != null && str.Length != 0)
          {
            // The year comes from the last segment only. For example, "x_2yr" gives "2", and a
            // title ending in "_" gives "1". "x_abc" gives "", which int.TryParse turns into count
            // 0, so p_atlex counts to the activation date itself.
            year = str[str.Length - 1];
            year = string.IsNullOrWhiteSpace(year)
              ? "1"
              : new string(year.TakeWhile(char.IsDigit)
                .ToArray());
          }

          int.TryParse(year, out count);
          // Convert.ToInt32 turns a missing value into 0, i.e. 1970. The epoch is used unconverted
          // and compared with UtcNow, so both sides are UTC.
          var userDate = new DateTime(1970, 1, 1).AddSeconds(
            Convert.ToInt32(Instance.RegistryHelper.GetHKCUKeyValue(IPMConfig.epochAtLicenseActivate)));
          var dateFor1or2yrsAfter = userDate.AddYears(count) - DateTime.UtcNow;
          var p_atlex = (int) Math.Round(dateFor1or2yrsAfter.TotalDays);
          Instance.RegistryHelper.SaveHKCUKeyValue("p_atlex", string.Format("{0}", p_atlex));
        }

        return ProductTitle;
      }
      catch (Exception e)
      {
        Instance.LogHelper.Logger.Error(e, "UpdateValidProductTitleStatus");
        return string.Empty;
      }
    }

    /// <summary>
    /// Returns the install date from the registry epoch, else from the config InstallDate, skipping
    /// blank or "0" values. Without either, or on error, it returns 31 days ago. A trial counted
    /// from that date has already ended: with 30 days, Ceiling gives -1 day left.
    /// </summary>
    private static DateTime GetVerifiedInstallDate()
    {
      try
      {
        var epochAtInstall = Instance.RegistryHelper.GetHKCUKeyValue(IPMConfig.epochAtInstall)
          .String();
        var installDate = Instance.ConfigHelper.GetValue(ConfigKey.InstallDate);

        if (!epochAtInstall.NullOrWhitespace() && epochAtInstall != "0")
          return epochAtInstall.EpochToLocalNoNull();

        if (!installDate.NullOrWhitespace() && installDate != "0")
          return installDate.EpochToLocalNoNull();

        return DateTime.Now.AddDays(-31);
      }
      catch (Exception e)
      {
        Instance.LogHelper.Logger.Error(e, "GetVerifiedInstallDate");
        return DateTime.Now.AddDays(-31);
      }
    }

    /// <summary>
    /// Reads the term length from the first '_' segment that ends in "yr", case-insensitively,
    /// taking its leading digits. For example, "x_2yr_pa" gives 2 and "x_10yr" gives 10. Anything
    /// else, such as no such segment or "x_yr", gives 1. A number too large for int throws inside
    /// Convert.ToInt32 and also returns 1.
    /// </summary>
    private static int GetYearCountFromProduct(string title)
    {
      try
      {
        var defaultYearCount = 1;

        if (!string.IsNullOrWhiteSpace(title))
        {
          var splitsString = title.Split(new[] {'_'});
          if (splitsString != null && splitsString.Length != 0)
          {
            var yearString = splitsString.FirstOrDefault(a => a?.ToLower()
              .EndsWith("yr") ?? false);

            if (!string.IsNullOrWhiteSpace(yearString))
            {
              yearString =
                new string(yearString.TakeWhile(char.IsDigit)
                  .ToArray());

              if (!string.IsNullOrWhiteSpace(yearString))
                return Convert.ToInt32(yearString);
            }
          }
        }

        return defaultYearCount;
      }
      catch (Exception e)
      {
        Instance.LogHelper.Logger.Error(e, "GetYearCountFromProduct");
        return 1;
      }
    }

    /// <summary>
    /// Tries to activate a key supplied from the registry. On success it writes fresh activation
    /// epochs, resets the disabled epoch, creates a GUID if missing and returns
    /// GetAntiTrackLicense. On activation failure it sends an analytics event for the error code
    /// and returns currentLicense unchanged. An exception also re-evaluates through
    /// GetAntiTrackLicense.
    /// </summary>
    public static License ProcessActivationKeyFromRegistry(string _activationKey,
      License currentLicense)
    {
      try
      {
        var result = Instance.CommonHelper.ActivationKeyValid(_activationKey);
        // The guard tests the static ActivationKey, not the _activationKey parameter, so an
        // attempt is made only when a key is already loaded and the parameter passes
        // ActivationKeyValid.
        if (!ActivationKey.NullOrWhitespace() && result.NullOrWhitespace())
        {
          var IsProduction = Instance.RegistryHelper.GetHKCUKeyValue("IsProduction")
            .String();
          IsProduction = string.IsNullOrWhiteSpace(IsProduction) || IsProduction == "1" ? "1" : "0";

          if (Aa.AutoActivate(Kc, _activationKey))
          {
            Instance.RegistryHelper.SaveHKCUKeyValue(IPMConfig.epochAtLicenseActivate,
              string.Format("{0}", DateTime.Now.LocalToEpochNoNull()
                .ToInt()));
            Instance.ConfigHelper.UpdateValueByKey(IPMConfig.epochAtLicenseActivate,
              string.Format("{0}", DateTime.Now.LocalToEpochNoNull()
                .ToInt()));

            Instance.RegistryHelper.SaveHKCUKeyValue(IPMConfig.epochAtLicenseDisabled, "0");
            Instance.ConfigHelper.UpdateValueByKey(IPMConfig.epochAtLicenseDisabled, "0");

            // Only config receives the key here. The registry ActivationKey value is left as it
            // was.
            Instance.ConfigHelper.UpdateValueByKey(ConfigKey.ActivationKey, _activationKey);

            var cDate = DateTime.Now;
            var epochAtLastPopupValueFromReg = cDate.ToString("MM/dd/yyyy HH:mm:ss:zzz");
            // The protection timestamp is written only when no value is stored, so an earlier
            // timestamp is kept.
            if (Instance.RegistryHelper.GetHKCUKeyValue("VelrarenIDProtection")
              .String()
              .NullOrWhitespace())
              Instance?.RegistryHelper.SaveHKCUKeyValue("VelrarenIDProtection", epochAtLastPopupValueFromReg);

            // The installation analytics event fires only together with GUID creation, i.e. once
            // per profile that had no GUID.
            if (Instance.RegistryHelper.GetHKCUKeyValue(ConfigKey.GUID)
              .String()
              .NullOrWhitespace())
            {
              Instance.RegistryHelper.SaveHKCUKeyValue(ConfigKey.GUID,
                Instance.CommonHelper.GetRandomString());

              // LICENSE CALLOUT INVOKE VIA GOOGLE ANALYTICS
              var m_dimensions = new Dictionary<string, string>();
              m_dimensions.Add("cm1", "1");
              Instance?.GAHelper?.EventActionCallout(GAConfig.Screenview.WelcomeScreen,
                GAConfig.EventCategory.Installation,
                Instance?.RegistryHelper?.GetHKCUKeyValue("app_version")
                .String(),
                string.Empty, string.Empty, m_dimensions);
              // LICENSE CALLOUT INVOKE VIA GOOGLE ANALYTICS
            }

            Instance.ConfigHelper.UpdateEpochData();

            return GetAntiTrackLicense();
          }

          /* LICENSE CALLOUT INVOKE VIA GOOGLE ANALYTICS #AG-2891 */
          var m_dimensions1 = new Dictionary<string, string>();
          // The same three error codes mapped elsewhere (124 already used, 121 disabled, 101 not
          // found) each send their own failure value. Any other code is reported as unknown.
          if (Aa.ErrCode == 124)
          {
            m_dimensions1.Add("cd19", GAConfig.EventValue.ActivationKeyMaxActivation);
            Instance?.GAHelper?.EventActionCallout(GAConfig.Screenview.WelcomeScreen,
              GAConfig.EventCategory.Licensing,
              GAConfig.EventAction.ActivationFailure, GAConfig.EventValue.ActivationKeyMaxActivationInt,
              string.Empty, m_dimensions1);
          }
          else if (Aa.ErrCode == 121)
          {
            m_dimensions1.Add("cd19", GAConfig.EventValue.AccountDisabled);
            Instance?.GAHelper?.EventActionCallout(GAConfig.Screenview.WelcomeScreen,
              GAConfig.EventCategory.Licensing,
              GAConfig.EventAction.ActivationFailure, GAConfig.EventValue.AccountDisabledInt,
              string.Empty, m_dimensions1);
          }
          else if (Aa.ErrCode == 101)
          {
            m_dimensions1.Add("cd19", GAConfig.EventValue.ActivationKeyNotFound);
            Instance?.GAHelper?.EventActionCallout(GAConfig.Screenview.WelcomeScreen,
              GAConfig.EventCategory.Licensing,
              GAConfig.EventAction.ActivationFailure, GAConfig.EventValue.ActivationKeyNotFoundInt,
              string.Empty, m_dimensions1);
          }
          else
          {
            m_dimensions1.Add("cd19", GAConfig.EventValue.ActivationFailureUnknown);
            Instance?.GAHelper?.EventActionCallout(GAConfig.Screenview.WelcomeScreen,
              GAConfig.EventCategory.Licensing,
              GAConfig.EventAction.ActivationFailure, GAConfig.EventValue.ActivationFailureUnknownInt,
              string.Empty, m_dimensions1);
          }
          /* LICENSE CALLOUT INVOKE VIA GOOGLE ANALYTICS #AG-2891 */
        }

        // Also reached without an attempt when the guard fails, so the caller keeps its current
        // tier.
        return currentLicense;
      }
      catch (Exception e)
      {
        Instance.LogHelper.Logger.Error(e, "ProcessActivationKeyFromRegistry");
        return GetAntiTrackLicense();
      }
    }

    #endregion
  }
}
