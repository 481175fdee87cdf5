/*
 * Initializes editor services whenever the editor loads scripts: the static constructor sets up
 * the JWT file store and the configuration in the temporary cache path against the DEV server. The
 * setup is async void, so failures are only logged, along with any inner message.
 */
using UnityEngine;
using BriraDor.Unity.Elements.Runtime.Core.Config;
using BriraDor.Unity.Elements.Runtime.Core.Auth;
using UnityEditor;
using BriraDor.Unity.Elements.Runtime.Core.Utilities;

namespace BriraDor.Unity.Elements.Editor
{
    [InitializeOnLoad]
    static class ElriVanSetup
    {
        static ElriVanSetup()
        {
            ElriVanSetupInit();
        }

        private static async void ElriVanSetupInit()
        {
            try
            {
                JwtFile.Init(Application.temporaryCachePath);
                await Config.InitEditorAsync(Application.dataPath, Application.temporaryCachePath, Config.SERVER_ENVIROMENT.DEV).ConfigureAwait(true);
            }
            catch (System.Exception e)
            {
                Debug.Log(e.Message);
                if (e.InnerException != null) { Debug.Log(e.InnerException.Message); }
            }
        }
    }
}
