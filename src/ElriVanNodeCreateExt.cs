/*
 * Extension that creates a node by posting the NodeCreate to the content service's node endpoint
 * and returns the created Node.
 */
using BriraDor.Unity.Elements.Runtime.Core.Config;
using BriraDor.Unity.Elements.Runtime.Core.Models;
using BriraDor.Unity.Elements.Runtime.Core.Utilities;
using System;

namespace BriraDor.Unity.Elements.Editor
{
    public static class ElriVanNodeCreateExt
    {
        public static async System.Threading.Tasks.Task<Node> CreateAsync(this NodeCreate nodeCreate)
        {
            try
            {
                // Failures are logged, then rethrown with the same message and the caught
                // exception's own inner exception.
                return await API.PostAsync<Node>($"{Config.URIs.ContentURI}/node", nodeCreate).ConfigureAwait(true);
            }
            catch (Exception e)
            {
                UnityEngine.Debug.Log(e.Message);
                throw new Exception(e.Message, e.InnerException);
            }
        }
    }
}
