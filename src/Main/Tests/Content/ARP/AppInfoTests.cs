/*
 * Checks how ARPAppInfo records a primary platform and decides which platforms it can handle, for
 * a fresh instance and after each of its setters (SetPrimaryPlatform, SetSupportedPlatforms,
 * SetSupportAllPlatforms) and for the static SupportAll value. Each test builds one instance and
 * then calls setters on it in sequence, so every step also checks that a later call replaces the
 * earlier platform state rather than adding to it. After each call, the private helper
 * Assert_PlatformStatus compares the primary platform and asserts CanHandlePlatform as true or
 * false for the listed platforms among Unknown, iOS, Android and Windows.
 */
using System;
using Zenvoro.Content;
using Zenvoro.Content.ARP;
using NUnit;
using NUnit.Framework;
using eldalio.Tests;

[QnDTestFixture]
public class AppInfoTests
{
    public AppInfoTests()
    {

    }

    /// <summary>
    /// Left empty; each test creates its own ARPAppInfo, so no state is shared between tests.
    /// </summary>
    [QnDSetup]
    public void Setup()
    {

    }

    /// <summary>
    /// Fixes the default state: a newly constructed ARPAppInfo reports Unknown as primary and
    /// handles none of the four platforms, not even Unknown.
    /// </summary>
    [QnDTest]
    public void Test_Initialisation()
    {
        ARPAppInfo appInfo = null;

        // Setup the app info.
        appInfo = new ARPAppInfo();

        // The empty valid array makes the helper assert nothing as handled, so this call only
        // checks the primary platform and the four negatives.
        Assert_PlatformStatus("new ARPAppInfo(): ",
                              appInfo,
                              ContentPlatform.Unknown,
                              new ContentPlatform[0],
                              new ContentPlatform[]{ ContentPlatform.Unknown,
                                                     ContentPlatform.iOS,
                                                     ContentPlatform.Android,
                                                     ContentPlatform.Windows});
    }

    /// <summary>
    /// The same instance is reused throughout, so each step proves that SetPrimaryPlatform discards
    /// the previous list instead of merging with it.
    /// </summary>
    [QnDTest]
    public void Test_SetPrimaryPlatform()
    {
        ARPAppInfo appInfo = null;

        // Setup the app info.
        appInfo = new ARPAppInfo();

        // Unknown only.
        appInfo.SetPrimaryPlatform(new ContentPlatform[]{ ContentPlatform.Unknown });
        // Unlike the default state, Unknown becomes handled once it is passed explicitly in the
        // list.
        Assert_PlatformStatus("Unknown only: ",
                              appInfo,
                              ContentPlatform.Unknown,
                              new ContentPlatform[]{ ContentPlatform.Unknown },
                              new ContentPlatform[]{ ContentPlatform.iOS,
                                                     ContentPlatform.Android,
                                                     ContentPlatform.Windows});

        // iOS only.
        appInfo.SetPrimaryPlatform(new ContentPlatform[]{ ContentPlatform.iOS });
        // Unknown, handled after the previous call, must now be rejected, showing the list was
        // replaced rather than extended.
        Assert_PlatformStatus("iOS only: ",
                              appInfo,
                              ContentPlatform.iOS,
                              new ContentPlatform[]{ ContentPlatform.iOS },
                              new ContentPlatform[]{ ContentPlatform.Unknown,
                                                     ContentPlatform.Android,
                                                     ContentPlatform.Windows});

        // Android only.
        appInfo.SetPrimaryPlatform(new ContentPlatform[]{ ContentPlatform.Android });
        Assert_PlatformStatus("Android only: ",
                              appInfo,
                              ContentPlatform.Android,
                              new ContentPlatform[]{ ContentPlatform.Android },
                              new ContentPlatform[]{ ContentPlatform.Unknown,
                                                     ContentPlatform.iOS,
                                                     ContentPlatform.Windows});

        // Empty array for primary platform.
        appInfo.SetPrimaryPlatform(new ContentPlatform[0]);
        // An empty array resets the instance to the same state as a fresh one: primary falls back
        // to Unknown and nothing is handled.
        Assert_PlatformStatus("Empty Array (nothing passed): ",
                              appInfo,
                              ContentPlatform.Unknown,
                              new ContentPlatform[0],
                              new ContentPlatform[]{ ContentPlatform.Unknown,
                                                     ContentPlatform.Android,
                                                     ContentPlatform.iOS,
                                                     ContentPlatform.Windows});

        // Empty array for primary platform.
        appInfo.SetPrimaryPlatform(new ContentPlatform[0]);
        // Repeating the empty call on an already empty state must leave it unchanged.
        Assert_PlatformStatus("Empty Array (explicitly passed): ",
                              appInfo,
                              ContentPlatform.Unknown,
                              new ContentPlatform[0],
                              new ContentPlatform[]{ ContentPlatform.Unknown,
                                                     ContentPlatform.Android,
                                                     ContentPlatform.iOS,
                                                     ContentPlatform.Windows});

        // Null passed.
        appInfo.SetPrimaryPlatform(null);
        // Null is expected to behave exactly like an empty array, with no exception and the same
        // reset state.
        Assert_PlatformStatus("Null Passed: ",
                              appInfo,
                              ContentPlatform.Unknown,
                              new ContentPlatform[0],
                              new ContentPlatform[]{ ContentPlatform.Unknown,
                                                     ContentPlatform.Android,
                                                     ContentPlatform.iOS,
                                                     ContentPlatform.Windows});

        // iOS and Android, then reverse.
        appInfo.SetPrimaryPlatform(new ContentPlatform[]{ ContentPlatform.iOS,
                                                          ContentPlatform.Android});
        // With two entries the first becomes the primary (iOS here) and both become handled;
        // Unknown and Windows, not listed, stay rejected.
        Assert_PlatformStatus("iOS and Android only: ",
                              appInfo,
                              ContentPlatform.iOS,
                              new ContentPlatform[]{ ContentPlatform.iOS,
                                                     ContentPlatform.Android },
                              new ContentPlatform[]{ ContentPlatform.Unknown,
                                                     ContentPlatform.Windows});

        appInfo.SetPrimaryPlatform(new ContentPlatform[]{ ContentPlatform.Android,
                                                          ContentPlatform.iOS});
        // Reversing the order changes only the primary, now Android; the handled set is the same
        // as in the previous step.
        Assert_PlatformStatus("Android and iOS only: ",
                              appInfo,
                              ContentPlatform.Android,
                              new ContentPlatform[]{ ContentPlatform.Android,
                                                     ContentPlatform.iOS },
                              new ContentPlatform[]{ ContentPlatform.Unknown,
                                                     ContentPlatform.Windows});
    }

    /// <summary>
    /// Here the primary and the handled list are passed separately, so the primary alone never
    /// makes a platform handled; only membership in the list does.
    /// </summary>
    [QnDTest]
    public void Test_SetSupportedPlatforms()
    {
        ARPAppInfo appInfo = null;

        // Setup the app info.
        appInfo = new ARPAppInfo();

        // Null null.
        appInfo.SetSupportedPlatforms(ContentPlatform.Unknown, null);
        // A null list handles nothing, so even the Unknown primary is rejected.
        Assert_PlatformStatus("Unknown, null: ",
                              appInfo,
                              ContentPlatform.Unknown,
                              new ContentPlatform[0],
                              new ContentPlatform[]{ ContentPlatform.Unknown,
                                                     ContentPlatform.iOS,
                                                     ContentPlatform.Android,
                                                     ContentPlatform.Windows});

        // Null, empty.
        appInfo.SetSupportedPlatforms(ContentPlatform.Unknown, new ContentPlatform[0]);
        // An empty list gives the same result as null.
        Assert_PlatformStatus("Unknown, new ContentPlatform[0]: ",
                              appInfo,
                              ContentPlatform.Unknown,
                              new ContentPlatform[0],
                              new ContentPlatform[]{ ContentPlatform.Unknown,
                                                     ContentPlatform.iOS,
                                                     ContentPlatform.Android,
                                                     ContentPlatform.Windows});

        // iOS.
        appInfo.SetSupportedPlatforms(ContentPlatform.iOS, null);
        // iOS becomes the primary yet is still not handled, because it is absent from the (null)
        // list.
        Assert_PlatformStatus("iOS, null: ",
                              appInfo,
                              ContentPlatform.iOS,
                              new ContentPlatform[0],
                              new ContentPlatform[]{ ContentPlatform.Unknown,
                                                     ContentPlatform.iOS,
                                                     ContentPlatform.Android,
                                                     ContentPlatform.Windows});
        // Same as the previous step with an empty list instead of null; iOS as primary is still
        // not handled.
        appInfo.SetSupportedPlatforms(ContentPlatform.iOS, new ContentPlatform[0]);
        Assert_PlatformStatus("iOS, new ContentPlatform[0]: ",
                              appInfo,
                              ContentPlatform.iOS,
                              new ContentPlatform[0],
                              new ContentPlatform[]{ ContentPlatform.Unknown,
                                                     ContentPlatform.iOS,
                                                     ContentPlatform.Android,
                                                     ContentPlatform.Windows});

        // Unknown and list.
        appInfo.SetSupportedPlatforms(ContentPlatform.Unknown, new ContentPlatform[]{ ContentPlatform.Unknown });
        // Unknown is handled here only because it is in the list, not because it is the primary.
        Assert_PlatformStatus("Unknown, [Unknown]: ",
                              appInfo,
                              ContentPlatform.Unknown,
                              new ContentPlatform[]{ ContentPlatform.Unknown },
                              new ContentPlatform[]{ ContentPlatform.iOS,
                                                     ContentPlatform.Android,
                                                     ContentPlatform.Windows});

        // iOS and list.
        appInfo.SetSupportedPlatforms(ContentPlatform.iOS, new ContentPlatform[]{ ContentPlatform.iOS });
        // Changing both primary and list to iOS replaces the Unknown entry from the previous step,
        // so Unknown is rejected again.
        Assert_PlatformStatus("iOS, [iOS]: ",
                              appInfo,
                              ContentPlatform.iOS,
                              new ContentPlatform[]{ ContentPlatform.iOS },
                              new ContentPlatform[]{ ContentPlatform.Unknown,
                                                     ContentPlatform.Android,
                                                     ContentPlatform.Windows});

        // Android and list.
        appInfo.SetSupportedPlatforms(ContentPlatform.Android, new ContentPlatform[]{ ContentPlatform.Android });
        Assert_PlatformStatus("Android, [Android]: ",
                              appInfo,
                              ContentPlatform.Android,
                              new ContentPlatform[]{ ContentPlatform.Android },
                              new ContentPlatform[]{ ContentPlatform.Unknown,
                                                     ContentPlatform.iOS,
                                                     ContentPlatform.Windows});

        // Unknown, iOS and Android (Leaves off Windows implicitly).
        appInfo.SetSupportedPlatforms(ContentPlatform.Unknown, new ContentPlatform[]{ ContentPlatform.iOS,
                                                                                       ContentPlatform.Android });
        // The primary Unknown is not in the list, so it is expected to be rejected while iOS and
        // Android are handled.
        Assert_PlatformStatus("Unknown, [iOS, Android]: ",
                              appInfo,
                              ContentPlatform.Unknown,
                              new ContentPlatform[]{ ContentPlatform.iOS,
                                                     ContentPlatform.Android},
                              new ContentPlatform[]{ ContentPlatform.Unknown,
                                                     ContentPlatform.Windows});

        // iOS, Unknown and Android (Leaves off Windows implicitly).
        appInfo.SetSupportedPlatforms(ContentPlatform.iOS, new ContentPlatform[]{ ContentPlatform.Unknown,
                                                                                  ContentPlatform.Android });
        // iOS is the primary but is rejected, while Unknown, only in the list, is handled.
        Assert_PlatformStatus("iOS, [Unknown, Android]: ",
                              appInfo,
                              ContentPlatform.iOS,
                              new ContentPlatform[]{ ContentPlatform.Unknown,
                                                     ContentPlatform.Android},
                              new ContentPlatform[]{ ContentPlatform.iOS,
                                                     ContentPlatform.Windows});

        // Android, Unknown, iOS and Windows (Leaves off Android explicitly, so
        // it is not handled even as the primary).
        appInfo.SetSupportedPlatforms(ContentPlatform.Android, new ContentPlatform[]{ ContentPlatform.Unknown,
                                                                                       ContentPlatform.iOS,
                                                                                       ContentPlatform.Windows });
        Assert_PlatformStatus("Android, [Unknown, iOS, Windows]: ",
                              appInfo,
                              ContentPlatform.Android,
                              new ContentPlatform[]{ ContentPlatform.Unknown,
                                                     ContentPlatform.iOS,
                                                     ContentPlatform.Windows},
                              new ContentPlatform[]{ ContentPlatform.Android });
    }

    /// <summary>
    /// SetSupportAllPlatforms takes just the primary; every one of the four platforms is then
    /// expected to be handled regardless of which primary is passed.
    /// </summary>
    [QnDTest]
    public void Test_SetSupportAllPlatforms()
    {
        ARPAppInfo appInfo = null;

        // Setup the app info.
        appInfo = new ARPAppInfo();

        // Unknown only.
        appInfo.SetSupportAllPlatforms(ContentPlatform.Unknown);
        // The empty invalid array means no platform is expected to be rejected.
        Assert_PlatformStatus("Unknown, SetSupportAllPlatforms: ",
                              appInfo,
                              ContentPlatform.Unknown,
                              new ContentPlatform[]{ ContentPlatform.Unknown,
                                                     ContentPlatform.iOS,
                                                     ContentPlatform.Android,
                                                     ContentPlatform.Windows },
                              new ContentPlatform[0]);

        // iOS only.
        appInfo.SetSupportAllPlatforms(ContentPlatform.iOS);
        // Switching the primary to iOS keeps all four platforms handled; only the primary value
        // changes.
        Assert_PlatformStatus("iOS, SetSupportAllPlatforms: ",
                              appInfo,
                              ContentPlatform.iOS,
                              new ContentPlatform[]{ ContentPlatform.Unknown,
                                                     ContentPlatform.iOS,
                                                     ContentPlatform.Android,
                                                     ContentPlatform.Windows },
                              new ContentPlatform[0]);

        // ARPAppInfo.SupportAll should remain with Unknown as the primary platform
        // (even though above it was set manually).
        appInfo = ARPAppInfo.SupportAll;
        // Expected: primary is Unknown and all four platforms are handled, the same result as
        // SetSupportAllPlatforms(Unknown).
        Assert_PlatformStatus("ARPAppInfo.SupportAll: ",
                              appInfo,
                              ContentPlatform.Unknown,
                              new ContentPlatform[]{ ContentPlatform.Unknown,
                                                     ContentPlatform.iOS,
                                                     ContentPlatform.Android,
                                                     ContentPlatform.Windows },
                              new ContentPlatform[0]);
    }

    /// <summary>
    /// Shared checker for all tests: asserts the primary platform, then CanHandlePlatform true for
    /// every entry in exp_valid_platforms and false for every entry in exp_invalid_platforms,
    /// prefixing each failure message with msgPrefix to name the step. A null argument skips that
    /// group of checks, and an empty array asserts nothing for it.
    /// </summary>
    private void Assert_PlatformStatus(string msgPrefix, ARPAppInfo appInfo, ContentPlatform? exp_primary_platform, ContentPlatform[] exp_valid_platforms, ContentPlatform[] exp_invalid_platforms)
    {
        // The nullable parameter lets a caller skip the primary check entirely; every caller in
        // this document passes a value, so the check always runs here.
        if(exp_primary_platform != null)
        {
            Assert.That(appInfo.GetPrimaryPlatform(), Is.EqualTo(exp_primary_platform.Value), msgPrefix + "should match primary platform");
        }

        if(exp_valid_platforms != null)
        {
            // One assertion per platform, so a failure message names the exact platform that was
            // not handled.
            for(int i = 0; i < exp_valid_platforms.Length; i++)
            {
                Assert.True(appInfo.CanHandlePlatform(exp_valid_platforms[i]), msgPrefix + "should handle platform: " + exp_valid_platforms[i]);
            }
        }

        if(exp_invalid_platforms != null)
        {
            // Mirror of the loop above with Assert.False for platforms that must be rejected.
            for(int i = 0; i < exp_invalid_platforms.Length; i++)
            {
                Assert.False(appInfo.CanHandlePlatform(exp_invalid_platforms[i]), msgPrefix + "should handle platform: " + exp_invalid_platforms[i]);
            }
        }
    }
}
