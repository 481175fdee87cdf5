using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using Newtonsoft.Json;

namespace BriraDor.Unity.Elements.Runtime.Core.Config
{
    /// <summary>
    /// Process-wide settings: the project's Assets folder and the server addresses of the chosen
    /// environment, read from the settings file shipped under Assets.
    /// </summary>
    public static class Config
    {
        public enum SERVER_ENVIROMENT
        {
            DEV,
            STAGING,
            PROD
        }

        /// <summary>
        /// Relative to the Assets folder.
        /// </summary>
        public const string SETTINGS_FILE = "Settings/ServerConfig.json";

        private static string _dataPath;

        /// <summary>
        /// The Assets folder given to InitEditorAsync; before that, "Assets" under the current folder
        /// (the Unity project root).
        /// </summary>
        public static string DataPath
        {
            get { return _dataPath ?? Path.GetFullPath("Assets").Replace('\\', '/'); }
            set { _dataPath = value; }
        }

        /// <summary>
        /// The server addresses in use.
        /// </summary>
        public static ServerURIs URIs { get; private set; } = new ServerURIs();

        /// <summary>
        /// Sets the Assets folder and reads the environment's addresses from the settings file
        /// (temporaryCachePath is not kept). The small file is read at once, so the addresses are
        /// set when this returns; a failure is in the task.
        /// </summary>
        public static Task InitEditorAsync(string dataPath, string temporaryCachePath, SERVER_ENVIROMENT environment)
        {
            try
            {
                DataPath = dataPath;
                URIs = ReadURIs(Path.Combine(dataPath, SETTINGS_FILE), environment);
                return Task.CompletedTask;
            }
            catch (Exception e)
            {
                return Task.FromException(e);
            }
        }

        private static ServerURIs ReadURIs(string file, SERVER_ENVIROMENT environment)
        {
            if (!File.Exists(file))
            {
                throw new FileNotFoundException("Server settings file not found: " + file, file);
            }

            var environments = JsonConvert.DeserializeObject<Dictionary<string, ServerURIs>>(File.ReadAllText(file));
            if (environments == null || !environments.TryGetValue(environment.ToString(), out var uris) || uris == null)
            {
                throw new Exception("No server settings for " + environment + " in " + file);
            }

            return uris;
        }
    }

    /// <summary>
    /// Base addresses of the back-end services, without a trailing slash.
    /// </summary>
    [Serializable]
    public class ServerURIs
    {
        public string AuthURI;
        public string ContentURI;
        public string TransferURI;
        public string HeatmapURI;
    }
}
