/*
 * Computes a privacy score for the product chosen at construction. The score draws on protection
 * settings in the configuration store, the browsers found on the machine and the cookie whitelist.
 * The public entry point passes Talnenia to a private scorer and scores any other product itself,
 * then saves that score to the current user's registry. Both scorers add points for enabled
 * protections, subtract penalties per browser for settings left off, clamp at zero and return 0 on
 * an exception. Both also write back to configuration, turning off protection flags for browsers
 * that are not installed, so scoring has side effects.
 */
using Newtonsoft.Json;
using PrivacyCore;
using PrivacyCore.Helper;
using PrivacyCore.Models;
using PrivacyCore.Models.Constants;
using PrivacyCore.Models.Enum;
using System;
using System.Linq;

namespace PrivacySDK.Helper
{
    /// <summary>
    /// Exposed to COM with a fixed GUID and an AutoDual class interface generated from the public
    /// members, so adding, removing or reordering public members changes the interface COM clients
    /// bind to.
    /// </summary>
    [System.Runtime.InteropServices.ComVisible(true)]
    [System.Runtime.InteropServices.ClassInterface(System.Runtime.InteropServices.ClassInterfaceType.AutoDual)]
    [System.Runtime.InteropServices.Guid("235E3B3C-2AE3-4A43-9A04-5244A6F5DE4A")]
    public class Generic
    {
        /// <summary>
        /// Set once in the constructor; GetPrivacyScore checks it to choose between the Talnenia
        /// scorer and the general one.
        /// </summary>
        Products Product;
        public Generic(Products product)
        {
            Product = product;
        }

        /// <summary>
        /// Scores out of 100 for the Talnenia product. Without VPN the maximum is 20 (net filter) +
        /// 50 (browsers) + 30 (hourly cookie clearing) = 100; with VPN it is 10 + 30 (VPN) + 30 +
        /// 30 = 100.
        /// </summary>
        private int GetioloPrivacyScore(bool isVpnToConsider)
        {
            try
            {
                int score = 0;
                // for talneniaNetfilter
                if (Convert.ToBoolean(PrivacyCore.PrivacyCore.Instance?.ConfigHelper?.GetValue(ConfigKey.GlobalFGChangesNetFilter)))
                {
                    // Convert.ToBoolean reads a missing instance, helper or value as false, so it
                    // adds nothing. A value that is not "true" or "false" text throws
                    // FormatException, which lands in the catch and makes the whole score 0.
                    score += isVpnToConsider ? 10 : 20;
                }

                // vap inactive
                if (isVpnToConsider)
                {
                    var vpnNetwork = PrivacyCore.PrivacyCore.Instance?.ConfigHelper?.GetValue(ConfigKey.VpnNetworkState);
                    if (vpnNetwork == "4")  // if vpn is not active
                    {
                        // Only state "4" adds the 30; any other value, including null, adds
                        // nothing.
                        score += 30;
                    }
                }

                string[] configParameters = { ConfigKey.GlobalFGChangesIE, ConfigKey.GlobalFGChangesFF, ConfigKey.GlobalFGChangesCH, ConfigKey.GlobalFGChangesOPERA, ConfigKey.GlobalFGChangesEDGE, ConfigKey.ClearCookiesInterval, ConfigKey.EnabledSchedCookieClearing };
                // Unlike the reads above, Instance and ConfigHelper are not null-checked here, so
                // a missing instance throws and the score falls to 0 in the catch. The snapshot is
                // taken before the per-browser flags are reset below, so this call scores the
                // flags as they were on entry and the resets only show up in later calls.
                var configs = PrivacyCore.PrivacyCore.Instance.ConfigHelper.GetValues(configParameters);
                // for cookie scheduler
                if (Convert.ToBoolean(configs[ConfigKey.EnabledSchedCookieClearing]))
                {
                    // Exact string match on the interval in hours, where shorter intervals earn
                    // more, from 5 for "168" up to 30 for "1". Any other value, such as "2" or
                    // "01", adds nothing.
                    switch (configs[ConfigKey.ClearCookiesInterval])
                    {
                        case "168":
                            score += 5;
                            break;
                        case "24":      // 1 day
                            score += 10;
                            break;
                        case "12":      // 12 hours
                            score += 15;
                            break;
                        case "6":       // 6 hours
                            score += 20;
                            break;
                        case "3":       // 3 hours
                            score += 25;
                            break;
                        case "1":       // 1 hour
                            score += 30;
                            break;
                    }
                }

                // currentActive is not used here. A null list makes every isValid flag false.
                var installedBrowsers = PrivacyCore.PrivacyCore.Instance.BrowserHelper.GetBrowsers(out var currentActive);
                var isValidChrome = installedBrowsers?.Any(a => a.Browser == Browsers.Chrome) ?? false;
                var isValidFF = installedBrowsers?.Any(a => a.Browser == Browsers.Firefox) ?? false;
                var isValidEdge = installedBrowsers?.Any(a => a.Browser == Browsers.Edge) ?? false;
                var isValidIE = installedBrowsers?.Any(a => a.Browser == Browsers.InternetExplorer) ?? false;
                var isValidOpera = installedBrowsers?.Any(a => a.Browser == Browsers.Opera) ?? false;
                // for cookie
                if (!isValidChrome)
                {
                    // Persist the protection flag as off for each of the five browsers not found,
                    // so a browser that is no longer installed cannot keep its flag on.
                    PrivacyCore.PrivacyCore.Instance?.ConfigHelper?.UpdateValueByKey(ConfigKey.GlobalFGChangesCH, "false");
                }
                if (!isValidFF)
                {
                    PrivacyCore.PrivacyCore.Instance?.ConfigHelper?.UpdateValueByKey(ConfigKey.GlobalFGChangesFF, "false");
                }
                if (!isValidOpera)
                {
                    PrivacyCore.PrivacyCore.Instance?.ConfigHelper?.UpdateValueByKey(ConfigKey.GlobalFGChangesOPERA, "false");
                }
                if (!isValidIE)
                {
                    PrivacyCore.PrivacyCore.Instance?.ConfigHelper?.UpdateValueByKey(ConfigKey.GlobalFGChangesIE, "false");
                }
                if (!isValidEdge)
                {
                    PrivacyCore.PrivacyCore.Instance?.ConfigHelper?.UpdateValueByKey(ConfigKey.GlobalFGChangesEDGE, "false");
                }
                // The base browser points need at least one of the five named browsers; other
                // entries in the list do not count here, unlike the general scorer.
                if (isValidChrome || isValidFF || isValidOpera || isValidIE || isValidEdge)
                {
                    score += isVpnToConsider ? 30 : 50;
                }
                // Each installed browser whose protection flag is off costs 10 points, or 6 with
                // VPN. An unset flag reads as false and is charged too.
                if (isValidChrome && !Convert.ToBoolean(configs[ConfigKey.GlobalFGChangesCH]))
                {
                    score -= isVpnToConsider ? 6 : 10;
                }
                if (isValidFF && !Convert.ToBoolean(configs[ConfigKey.GlobalFGChangesFF]))
                {
                    score -= isVpnToConsider ? 6 : 10;
                }
                if (isValidOpera && !Convert.ToBoolean(configs[ConfigKey.GlobalFGChangesOPERA]))
                {
                    score -= isVpnToConsider ? 6 : 10;
                }
                if (isValidIE && !Convert.ToBoolean(configs[ConfigKey.GlobalFGChangesIE]))
                {
                    score -= isVpnToConsider ? 6 : 10;
                }
                if (isValidEdge && !Convert.ToBoolean(configs[ConfigKey.GlobalFGChangesEDGE]))
                {
                    score -= isVpnToConsider ? 6 : 10;
                }
                // When all five flags are off, missing browsers are charged as well, so all five
                // cost the penalty and the browser points cancel out: without VPN 50 - 5 × 10 = 0,
                // with VPN 30 - 5 × 6 = 0. Example without VPN, only Chrome installed, all flags
                // off: 50 - 10 for Chrome - 40 for the four missing = 0.
                if (!Convert.ToBoolean(configs[ConfigKey.GlobalFGChangesCH]) && !Convert.ToBoolean(configs[ConfigKey.GlobalFGChangesFF]) &&
                    !Convert.ToBoolean(configs[ConfigKey.GlobalFGChangesOPERA]) && !Convert.ToBoolean(configs[ConfigKey.GlobalFGChangesIE]) && !Convert.ToBoolean(configs[ConfigKey.GlobalFGChangesEDGE]))
                {
                    if (!isValidChrome) score -= isVpnToConsider ? 6 : 10;
                    if (!isValidFF) score -= isVpnToConsider ? 6 : 10;
                    if (!isValidOpera) score -= isVpnToConsider ? 6 : 10;
                    if (!isValidIE) score -= isVpnToConsider ? 6 : 10;
                    if (!isValidEdge) score -= isVpnToConsider ? 6 : 10;
                }
                // for cookie whitelist
                var cookieWhitelists = PrivacyCore.PrivacyCore.Instance?.WhitelistHelper?.GetCookieWhitelistFromFile();
                // A null whitelist makes the lifted comparison false, so the else branch runs and
                // subtracts 0. Example: 3 entries cost 6, and 8 entries cost the capped 10.
                if (cookieWhitelists?.Length > 5)
                {
                    score -= 10;
                }
                else
                {
                    score -= (cookieWhitelists?.Length ?? 0) * 2;
                }
                // Only the lower bound is clamped; no upper clamp is applied.
                score = score < 0 ? 0 : score;
                return score;
            }
            catch (Exception ex)
            {
                // Any failure, including config values that don't parse, is logged and reported as
                // 0, which callers cannot tell apart from a real zero score.
                PrivacyCore.PrivacyCore.Instance?.LogHelper?.Logger?.Error(ex);
                return 0;
            }
        }

        /// <summary>
        /// Scores out of 100 for products other than Talnenia, and stores the result in the current
        /// user's registry. Without VPN the maximum is 20 + 80 = 100; with VPN it is 10 + 30 (elite
        /// only) + 60 = 100, so a caller that is not elite tops out at 70.
        /// </summary>
        public int? GetPrivacyScore(bool isVpnToConsider, bool isElite)
        {
            // Nullable, but starts at 0, and it stays non-null as long as every term added or
            // subtracted below is non-null.
            int? score = 0;
            try
            {
                // The Talnenia path returns early and never writes the score to the registry.
                if (Product == Products.Talnenia)
                {
                    score = GetioloPrivacyScore(isVpnToConsider);
                    return score;
                }
                // for talneniaNetfilter
                if (Convert.ToBoolean(PrivacyCore.PrivacyCore.Instance?.ConfigHelper?.GetValue(ConfigKey.GlobalFGChangesNetFilter)))
                {
                    // Same net filter rule as the Talnenia scorer: 20 points, or 10 when VPN is
                    // considered.
                    score += isVpnToConsider ? 10 : 20;
                }
                // vap inactive in elite Protection
                if (isVpnToConsider)
                {
                    var vpnNetwork = PrivacyCore.PrivacyCore.Instance?.ConfigHelper?.GetValue(ConfigKey.VpnNetworkState);
                    if (vpnNetwork == "4")  // if vpn is not active
                    {
                        // The 30 VPN points need all three conditions: VPN considered, state "4",
                        // and isElite.
                        if (isElite)
                            score += 30;
                    }
                }
                // Not null-checked, so a missing instance throws and the catch returns 0 without
                // touching the registry.
                var installedBrowsers = PrivacyCore.PrivacyCore.Instance.BrowserHelper.GetBrowsers(out var currentActive);
                var isValidChrome = installedBrowsers?.Any(a => a.Browser == Browsers.Chrome) ?? false;
                var isValidFF = installedBrowsers?.Any(a => a.Browser == Browsers.Firefox) ?? false;
                var isValidEdge = installedBrowsers?.Any(a => a.Browser == Browsers.Edge) ?? false;
                var isValidIE = installedBrowsers?.Any(a => a.Browser == Browsers.InternetExplorer) ?? false;
                var isValidOpera = installedBrowsers?.Any(a => a.Browser == Browsers.Opera) ?? false;
                // Unlike the Talnenia path, missing browsers also have their cookie clear interval
                // reset to "0", and this happens before the values are read below.
                if (!isValidChrome)
                {
                    PrivacyCore.PrivacyCore.Instance?.ConfigHelper?.UpdateValueByKey(ConfigKey.GlobalFGChangesCH, "false");
                    // Storing "0" for a missing browser means its interval never blocks the
                    // all-zero interval check further down.
                    PrivacyCore.PrivacyCore.Instance?.ConfigHelper?.UpdateValueByKey(ConfigKey.CookieClearIntervalCH, "0");
                }
                if (!isValidFF)
                {
                    PrivacyCore.PrivacyCore.Instance?.ConfigHelper?.UpdateValueByKey(ConfigKey.GlobalFGChangesFF, "false");
                    PrivacyCore.PrivacyCore.Instance?.ConfigHelper?.UpdateValueByKey(ConfigKey.CookieClearIntervalFF, "0");
                }
                if (!isValidOpera)
                {
                    PrivacyCore.PrivacyCore.Instance?.ConfigHelper?.UpdateValueByKey(ConfigKey.GlobalFGChangesOPERA, "false");
                    PrivacyCore.PrivacyCore.Instance?.ConfigHelper?.UpdateValueByKey(ConfigKey.CookieClearIntervalOpera, "0");
                }
                if (!isValidIE)
                {
                    PrivacyCore.PrivacyCore.Instance?.ConfigHelper?.UpdateValueByKey(ConfigKey.GlobalFGChangesIE, "false");
                    PrivacyCore.PrivacyCore.Instance?.ConfigHelper?.UpdateValueByKey(ConfigKey.CookieClearIntervalIE, "0");
                }
                if (!isValidEdge)
                {
                    PrivacyCore.PrivacyCore.Instance?.ConfigHelper?.UpdateValueByKey(ConfigKey.GlobalFGChangesEDGE, "false");
                    PrivacyCore.PrivacyCore.Instance?.ConfigHelper?.UpdateValueByKey(ConfigKey.CookieClearIntervalEdge, "0");
                }
                string[] configParameters = {
                    ConfigKey.GlobalFGChangesIE,
                    ConfigKey.GlobalFGChangesFF,
                    ConfigKey.GlobalFGChangesCH,
                    ConfigKey.GlobalFGChangesOPERA,
                    ConfigKey.GlobalFGChangesEDGE,
                    ConfigKey.CookieClearIntervalCH,
                    ConfigKey.CookieClearIntervalOpera,
                    ConfigKey.CookieClearIntervalFF,
                    ConfigKey.CookieClearIntervalIE,
                    ConfigKey.CookieClearIntervalEdge
                };
                var configs = PrivacyCore.PrivacyCore.Instance.ConfigHelper.GetValues(configParameters);
                // Any entry in the list counts here, not only the five named browsers.
                if (installedBrowsers?.Any() ?? false)
                    score += isVpnToConsider ? 60 : 80; // for cookie
                if (isValidChrome && !Convert.ToBoolean(configs[ConfigKey.GlobalFGChangesCH]))
                {
                    score -= isVpnToConsider ? 6 : 10;
                }
                if (isValidFF && !Convert.ToBoolean(configs[ConfigKey.GlobalFGChangesFF]))
                {
                    score -= isVpnToConsider ? 6 : 10;
                }
                if (isValidOpera && !Convert.ToBoolean(configs[ConfigKey.GlobalFGChangesOPERA]))
                {
                    score -= isVpnToConsider ? 6 : 10;
                }
                if (isValidIE && !Convert.ToBoolean(configs[ConfigKey.GlobalFGChangesIE]))
                {
                    score -= isVpnToConsider ? 6 : 10;
                }
                if (isValidEdge && !Convert.ToBoolean(configs[ConfigKey.GlobalFGChangesEDGE]))
                {
                    score -= isVpnToConsider ? 6 : 10;
                }
                // Missing browsers were forced to "false" before the snapshot, so this holds when
                // every installed browser's flag is off. The browser penalties then total 50
                // without VPN or 30 with VPN, leaving 80 - 50 = 30 or 60 - 30 = 30 of the base for
                // the scheduler penalties that follow.
                if (!Convert.ToBoolean(configs[ConfigKey.GlobalFGChangesCH]) && !Convert.ToBoolean(configs[ConfigKey.GlobalFGChangesFF]) &&
                    !Convert.ToBoolean(configs[ConfigKey.GlobalFGChangesOPERA]) && !Convert.ToBoolean(configs[ConfigKey.GlobalFGChangesIE]) && !Convert.ToBoolean(configs[ConfigKey.GlobalFGChangesEDGE]))
                {
                    if (!isValidChrome) score -= isVpnToConsider ? 6 : 10;
                    if (!isValidFF) score -= isVpnToConsider ? 6 : 10;
                    if (!isValidOpera) score -= isVpnToConsider ? 6 : 10;
                    if (!isValidIE) score -= isVpnToConsider ? 6 : 10;
                    if (!isValidEdge) score -= isVpnToConsider ? 6 : 10;
                }
                // Each installed browser is charged whatever GetCookieSchedulerScore returns for
                // its clear interval. Missing browsers are skipped here and handled by the
                // all-zero check below.
                if (isValidChrome)
                {
                    score -= PrivacyCore.PrivacyCore.Instance.GetCookieSchedulerScore(configs[ConfigKey.CookieClearIntervalCH]);
                }
                if (isValidOpera)
                {
                    score -= PrivacyCore.PrivacyCore.Instance.GetCookieSchedulerScore(configs[ConfigKey.CookieClearIntervalOpera]);
                }
                if (isValidFF)
                {
                    score -= PrivacyCore.PrivacyCore.Instance.GetCookieSchedulerScore(configs[ConfigKey.CookieClearIntervalFF]);
                }
                if (isValidIE)
                {
                    score -= PrivacyCore.PrivacyCore.Instance.GetCookieSchedulerScore(configs[ConfigKey.CookieClearIntervalIE]);
                }
                if (isValidEdge)
                {
                    score -= PrivacyCore.PrivacyCore.Instance.GetCookieSchedulerScore(configs[ConfigKey.CookieClearIntervalEdge]);
                }
                // Convert.ToInt32 reads a null interval as 0 and throws on non-numeric text, which
                // sends the method to the catch. Missing browsers were set to "0" above, so this
                // passes when no installed browser has a nonzero interval.
                if (Convert.ToInt32(configs[ConfigKey.CookieClearIntervalCH]) == 0 &&
                    Convert.ToInt32(configs[ConfigKey.CookieClearIntervalOpera]) == 0 &&
                    Convert.ToInt32(configs[ConfigKey.CookieClearIntervalFF]) == 0 &&
                    Convert.ToInt32(configs[ConfigKey.CookieClearIntervalIE]) == 0 &&
                    Convert.ToInt32(configs[ConfigKey.CookieClearIntervalEdge]) == 0)
                {
                    // A flat 6 per missing browser, whether or not VPN is considered. Example:
                    // with only Chrome installed and its interval "0", the four missing browsers
                    // cost 4 × 6 = 24 here, on top of Chrome's own scheduler penalty.
                    if (!isValidChrome) score -= 6;
                    if (!isValidOpera) score -= 6;
                    if (!isValidFF) score -= 6;
                    if (!isValidIE) score -= 6;
                    if (!isValidEdge) score -= 6;
                }
                // for cookie whitelist
                var cookieWhitelists = PrivacyCore.PrivacyCore.Instance?.WhitelistHelper?.GetCookieWhitelistFromFile();
                // Same rule as the Talnenia path: 2 points per entry, capped at 10 once there are
                // more than five entries.
                if (cookieWhitelists != null && cookieWhitelists.Length > 5)
                {
                    score -= 10;
                }
                else
                {
                    score -= (cookieWhitelists?.Length ?? 0) * 2;
                }
                // Clamped at zero before saving, so a negative score is never written to the
                // registry.
                score = score < 0 ? 0 : score;
                // Only this path saves, under "PrivacyScore" in the current user's hive. If the
                // save throws, the catch returns 0 even though a score was computed.
                PrivacyCore.PrivacyCore.Instance.RegistryHelper.SaveHKCUKeyValue("PrivacyScore", score.String());
                return score;
            }
            catch (Exception ex)
            {
                // An exception before the save leaves the previously saved registry score in place
                // while 0 is returned.
                PrivacyCore.PrivacyCore.Instance?.LogHelper?.Logger?.Error(ex);
                return 0;
            }
        }
    }
}
