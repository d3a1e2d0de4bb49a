/*
 * Holds Funzay connection settings in a ScriptableObject singleton exposed through static
 * properties. The instance is loaded on first access from a Resources asset named FunzaySettings,
 * or created in memory with the field defaults when no such asset loads. Every setter writes the
 * field on that shared instance and then calls DirtyEditor.
 */
using System.IO;
using UnityEngine;

/// <summary>
/// Settings for Funzay Unity package.
/// </summary>
namespace PelraRel
{
    /// <summary>
    /// Funzay scriptable settings.
    /// </summary>
    public class FunzaySettings : ScriptableObject
    {
        /// <summary>
        /// Cached after the first Instance access and reused by every property.
        /// </summary>
        private static FunzaySettings instance;

        /// <summary>
        /// This initialiser applies to an instance created in memory; a loaded asset carries its
        /// own serialized value.
        /// </summary>
        [SerializeField]
        private string domainName = "http://rcmobile.example";

        [SerializeField]
        private int playerLevel;

        [SerializeField]
        private string androidConsumerKey;

        [SerializeField]
        private string androidConsumerSecret;

        /// <summary>
        /// iOS keeps separate key and secret pairs for phone and pad, while Android has a single
        /// pair.
        /// </summary>
        [SerializeField]
        private string iosConsumerKeyPhone = string.Empty;

        [SerializeField]
        private string iosConsumerSecretPhone = string.Empty;

        [SerializeField]
        private string iosConsumerKeyPad = string.Empty;

        [SerializeField]
        private string iosConsumerSecretPad = string.Empty;

        [SerializeField]
        private string iosSchema;

        private static FunzaySettings Instance
        {
            get
            {
                // Resources.Load returns null for a missing asset, and the as-cast yields null for
                // an asset of another type; both cases fall through to CreateInstance.
                if (FunzaySettings.instance == null)
                {
                    FunzaySettings.instance = Resources.Load(FunzaySettingsAssetName) as FunzaySettings;
                    if (FunzaySettings.instance == null)
                    {
                        // The code does not save this fallback as an asset, so values set on it
                        // stay on this in-memory instance.
                        FunzaySettings.instance = CreateInstance<FunzaySettings>();
                    }
                }
                return FunzaySettings.instance;
            }
        }

        /// <summary>
        /// Like every property below, a read or write goes through Instance, so the first access
        /// triggers the asset load.
        /// </summary>
        public static string DomainName
        {
            get
            {
                return FunzaySettings.Instance.domainName;
            }

            set
            {
                FunzaySettings.Instance.domainName = value;
                DirtyEditor();
            }
        }

        public static string AndroidConsumerKey
        {
            get
            {
                return FunzaySettings.Instance.androidConsumerKey;
            }

            set
            {
                FunzaySettings.Instance.androidConsumerKey = value;
                DirtyEditor();
            }
        }

        public static string AndroidConsumerSecret
        {
            get
            {
                return FunzaySettings.Instance.androidConsumerSecret;
            }
            
            set
            {
                FunzaySettings.Instance.androidConsumerSecret = value;
                DirtyEditor();
            }
        }
        
        /// <summary>
        /// The caller chooses between the phone and pad variants; nothing in this class picks one
        /// by device.
        /// </summary>
        public static string iOSConsumerKeyPhone
        {
            get
            {
                return FunzaySettings.Instance.iosConsumerKeyPhone;
            }
            
            set
            {
                FunzaySettings.Instance.iosConsumerKeyPhone = value;
                DirtyEditor();
            }
        }
        
        public static string iOSConsumerSecretPhone
        {
            get
            {
				return FunzaySettings.Instance.iosConsumerSecretPhone;
            }
            
            set
            {
                FunzaySettings.Instance.iosConsumerSecretPhone = value;
                DirtyEditor();
            }
        }
        
        public static string iOSConsumerKeyPad
        {
            get
            {
                return FunzaySettings.Instance.iosConsumerKeyPad;
            }
            
            set
            {
                FunzaySettings.Instance.iosConsumerKeyPad = value;
                DirtyEditor();
            }
        }
        
        public static string iOSConsumerSecretPad
        {
            get
            {
                return FunzaySettings.Instance.iosConsumerSecretPad;
            }
            
            set
            {
                FunzaySettings.Instance.iosConsumerSecretPad = value;
                DirtyEditor();
            }
        }
        
        /// <summary>
        /// Returns the serialized iosSchema of the shared instance; unlike the other iOS strings,
        /// this field has no initialiser.
        /// </summary>
        public static string iOSSchema
        {
            get
            {
				return FunzaySettings.Instance.iosSchema;
            }
            
            set
            {
                FunzaySettings.Instance.iosSchema = value;
                DirtyEditor();
            }
        }

        /// <summary>
        /// Called by every setter after the field is assigned.
        /// </summary>
        private static void DirtyEditor()
        { }

        /// <summary>
        /// File settings name.
        /// </summary>
        private const string FunzaySettingsAssetName = "FunzaySettings";
        
        /// <summary>
        /// Path to settings asset file.
        /// </summary>
        private const string FunzaySettingsPath = "PelraRel/Resources";
        
        /// <summary>
        /// Extension for asset.
        /// </summary>
        private const string FunzaySettingsAssetExtension = ".asset";
	}
}
