/*
 * Gives the client's settings, read once from the Resources text asset ClientConfig, parsed as a
 * JSON object, into a hashtable the first time Instance is used. Each property looks up its own
 * key on every get. Text settings come back as null when the key is missing or holds no string.
 * Number and flag settings go through Convert, so a missing key gives 0 or false. Client.Launch
 * reaches Instance through Init, so the file is read at that first access and Init then ends at
 * once.
 */
using System;
using System.Collections;
using UnityEngine;

namespace UnityFramework
{
    /// <summary>
    /// The client's settings, from the settings file Resources/ClientConfig (JSON): the server URLs and the resource
    /// download heads for each server environment, the channel, the version, the height the screens were built for
    /// and the SMTP server that feedback mail goes to.
    /// </summary>
    public class ConfigManager
    {
        private static ConfigManager _instance;

        public static ConfigManager Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new ConfigManager();
                }
                return _instance;
            }
        }

        private readonly Hashtable _settings;

        private ConfigManager()
        {
            TextAsset file = Resources.Load<TextAsset>("ClientConfig");
            // A missing asset, or a decode result that is not a Hashtable, leaves an empty table,
            // so every lookup below reads a missing key instead of throwing.
            _settings = (file == null ? null : MiniJSON.jsonDecode(file.text) as Hashtable) ?? new Hashtable();
        }

        public string HttpURLHead
        {
            get { return _settings["HttpURLHead"] as string; }
        }

        public string HttpURLHead_Test_Internal
        {
            get { return _settings["HttpURLHead_Test_Internal"] as string; }
        }

        public string HttpURLHead_Test_External
        {
            get { return _settings["HttpURLHead_Test_External"] as string; }
        }

        public string DownloadURLHead
        {
            get { return _settings["DownloadURLHead"] as string; }
        }

        public string DownloadURLHead_Test_Internal
        {
            get { return _settings["DownloadURLHead_Test_Internal"] as string; }
        }

        public string DownloadURLHead_Test_External
        {
            get { return _settings["DownloadURLHead_Test_External"] as string; }
        }

        public string Channel
        {
            get { return _settings["Channel"] as string; }
        }

        public string Version
        {
            get { return _settings["Version"] as string; }
        }

        public float BuildHeight
        {
            // Convert.ToSingle takes the JSON number in whatever numeric type the decoder gave it,
            // so a double 1334 becomes 1334f; a missing key (null) gives 0.
            get { return Convert.ToSingle(_settings["BuildHeight"]); }
        }

        public string MailHost
        {
            get { return _settings["MailHost"] as string; }
        }

        public int MailPort
        {
            get { return Convert.ToInt32(_settings["MailPort"]); }
        }

        public bool MailSsl
        {
            get { return Convert.ToBoolean(_settings["MailSsl"]); }
        }

        public string MailUser
        {
            get { return _settings["MailUser"] as string; }
        }

        public string MailPassword
        {
            get { return _settings["MailPassword"] as string; }
        }

        public IEnumerator Init()
        {
            // Nothing to wait for, because the constructor already read the settings when Instance
            // was reached.
            yield break;
        }
    }
}
