/*
 * Keeps the player's online identity values in static fields backed by Unity PlayerPrefs. Each
 * property loads its key from PlayerPrefs on first read, using null in the field to mean "not
 * loaded yet". Most setters update the field and write the key; TagId and RegionId write only when
 * the value changed, and GPId, TagId and RegionId do not call PlayerPrefs.Save. Init stores a
 * signed-in user's values, and Reset wipes both the cache and the stored keys.
 */
using System.Text;
using UnityEngine;

public static class OnlineSystemPersistentStore
{
    /// <summary>
    /// PlayerPrefs keys, all sharing one prefix so that they stay apart from the game's other
    /// stored settings.
    /// </summary>
    public const string DEVICE_ID = "OnlinePersistent_DEVICE_ID";
    public const string DEVICE_OS = "OnlinePersistent_DEVICE_OS";
    public const string USER_ID = "OnlinePersistent_USER_ID";
    public const string DISPLAY_NAME = "OnlinePersistent_DISPLAY_NAME";
    public const string HAS_UPDATED = "OnlinePersistent_HAS_UPDATED";
    public const string LAST_ONLINE_BACKUP = "OnlinePersistent_LAST_ONLINE_BACKUP";
    public const string FB_ID = "OnlinePersistent_FB_ID";
	    public const string EMAIL_ID = "OnlinePersistent_EMAIL_ID";
    public const string GC_ID = "OnlinePersistent_GC_ID";
    public const string GP_ID = "OnlinePersistent_GP_ID";
    public const string TAG_ID = "OnlinePersistent_TAG_ID";
    public const string REGION_ID = "OnlinePersistent_REGION_ID";

    private static string deviceId;
    private static string deviceOS;
    private static string userId;
    private static string displayName;
    private static string lastOnlineBackupVersion;
    private static string fbId;
	    private static string emailId;
    private static string gcId;
    private static string gpId;
    private static string tagId;
    private static string regionId;

    /// <summary>
    /// Clears every cached field back to its "not loaded" value and deletes every key, then saves
    /// once. A later read loads from PlayerPrefs again and gets its empty default.
    /// </summary>
    public static void Reset()
    {
        deviceId = null;
        deviceOS = null;
        userId = null;
        displayName = null;
        hasUpdated = -1;
        lastOnlineBackupVersion = null;
        fbId = null;
		        emailId = null;
        gcId = null;
        gpId = null;
        tagId = null;
        regionId = null;

        PlayerPrefs.DeleteKey(DEVICE_ID);
        PlayerPrefs.DeleteKey(DEVICE_OS);
        PlayerPrefs.DeleteKey(USER_ID);
        PlayerPrefs.DeleteKey(DISPLAY_NAME);
        PlayerPrefs.DeleteKey(HAS_UPDATED);
        PlayerPrefs.DeleteKey(LAST_ONLINE_BACKUP);
        PlayerPrefs.DeleteKey(FB_ID);
        PlayerPrefs.DeleteKey(EMAIL_ID);
        PlayerPrefs.DeleteKey(GC_ID);
        PlayerPrefs.DeleteKey(GP_ID);
        PlayerPrefs.DeleteKey(TAG_ID);
        PlayerPrefs.DeleteKey(REGION_ID);

        PlayerPrefs.Save();
    }

    /// <summary>
    /// DeviceId, DeviceOS, UserId and DisplayName are always overwritten. The three linked account
    /// ids are only written when non-null, so passing null keeps a previously stored id. Email,
    /// tag, region and backup version are not touched here.
    /// </summary>
    public static void Init(string newDeviceId, string newDeviceOS, string newUserId, string displayName, string fbId, string gcId, string gpId)
    {
        DeviceId = newDeviceId;
        DeviceOS = newDeviceOS;
        UserId = newUserId;
        DisplayName = displayName;
        if (fbId != null)
        {
            FBId = fbId;
        }
        if (gcId != null)
        {
            GCId = gcId;
        }
        if (gpId != null)
        {
            GPId = gpId;
        }
        
    }

    public static string DeviceId
    {
        get
        {
            // PlayerPrefs.GetString returns an empty string for a missing key. After the first
            // read the field therefore holds "" rather than null, and PlayerPrefs is not queried
            // again until Reset.
            if (deviceId == null)
            {
                deviceId = PlayerPrefs.GetString(DEVICE_ID);
            }
            return deviceId;
        }

        set
        {
            deviceId = value;
            PlayerPrefs.SetString(DEVICE_ID, value);
            PlayerPrefs.Save();
        }
    }

    public static string DeviceOS
    {
        get
        {
            if (deviceOS == null)
            {
                deviceOS = PlayerPrefs.GetString(DEVICE_OS);
            }
            return deviceOS;
        }

        set
        {
            deviceOS = value;
            PlayerPrefs.SetString(DEVICE_OS, value);
            PlayerPrefs.Save();
        }
    }

    public static string DisplayName
    {
        get
        {
            if (displayName == null)
            {
                displayName = PlayerPrefs.GetString(DISPLAY_NAME);
            }
            return displayName;
        }

        set
        {
            displayName = value;
            PlayerPrefs.SetString(DISPLAY_NAME, value);
            PlayerPrefs.Save();
        }
    }

    public static string UserId
    {
        get
        {
            if (userId == null)
            {
                userId = PlayerPrefs.GetString(USER_ID);
            }
            return userId;
        }

        set
        {
            userId = value;
            PlayerPrefs.SetString(USER_ID, value);
            PlayerPrefs.Save();
        }
    }


    /// <summary>
    /// Holds three states: -1 means not yet read, 0 means false and 1 means true. For example,
    /// after Reset it is -1, so the next read loads the stored int.
    /// </summary>
    private static int hasUpdated = -1;

    public static bool UpdatedGameDataFlag
    {
        get
        {
            if (hasUpdated == -1)
            {
                hasUpdated = PlayerPrefs.GetInt(HAS_UPDATED);
            }
            // GetInt yields 0 for a missing key, so an unset flag reads as false. Any stored value
            // other than 1 also reads as false.
            return hasUpdated == 1;
        }

        set
        {
            hasUpdated = value ? 1 : 0;
            PlayerPrefs.SetInt(HAS_UPDATED, hasUpdated);
            PlayerPrefs.Save();
        }
    }

    public static string LastOnlineBackupVersion
    {
        get
        {
            if (lastOnlineBackupVersion == null)
            {
                lastOnlineBackupVersion = PlayerPrefs.GetString(LAST_ONLINE_BACKUP);
            }
            return lastOnlineBackupVersion;
        }

        set
        {
            lastOnlineBackupVersion = value;
            PlayerPrefs.SetString(LAST_ONLINE_BACKUP, value);
            PlayerPrefs.Save();
        }
    }

    public static string FBId
    {
        get
        {
            if (fbId == null)
            {
                fbId = PlayerPrefs.GetString(FB_ID);
            }
            return fbId;
        }

        set
        {
            fbId = value;
            PlayerPrefs.SetString(FB_ID, value);
            PlayerPrefs.Save();
        }
    }
	
	     public static string EmailId
    {
        get
        {
            if (emailId == null)
            {
                emailId = PlayerPrefs.GetString(EMAIL_ID);
            }
            return emailId;
        }

        set
        {
            emailId = value;
            PlayerPrefs.SetString(EMAIL_ID, value);
            PlayerPrefs.Save();
        }
    }

    public static string GCId
    {
        get
        {
            if (gcId == null)
            {
                gcId = PlayerPrefs.GetString(GC_ID);
            }
            return gcId;
        }

        set
        {
            gcId = value;
            PlayerPrefs.SetString(GC_ID, value);
            PlayerPrefs.Save();
        }
    }

    public static string GPId
    {
        get
        {
            if (gpId == null)
            {
                gpId = PlayerPrefs.GetString(GP_ID);
            }
            return gpId;
        }

        // No PlayerPrefs.Save follows here. The value reaches disk on the next Save made by
        // another setter, or when Unity saves preferences on exit.
        set
        {
            gpId = value;
            PlayerPrefs.SetString(GP_ID, value);
        }
    }


    public static string TagId
    {
        get
        {
            if (tagId == null)
            {
                tagId = PlayerPrefs.GetString(TAG_ID);
            }
            return tagId;
        }

        set
        {
            // The comparison is against the cached field, which is still null if TagId was never
            // read, so the first set writes even when the stored value is equal. Nothing calls
            // Save here.
            if (value != tagId)
            {
                tagId = value;
                PlayerPrefs.SetString(TAG_ID, value);
            }
        }
    }

    public static string RegionId
    {
        get
        {
            if (regionId == null)
            {
                regionId = PlayerPrefs.GetString(REGION_ID);
            }
            return regionId;
        }

        set
        {
            // Same change check as TagId. The value is not saved to disk at this point either.
            if (value != regionId)
            {
                regionId = value;
                PlayerPrefs.SetString(REGION_ID, value);
            }
        }
    }



}
