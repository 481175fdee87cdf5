using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using BriraDor.Unity.Elements.Editor.CustomAttributes;
using BriraDor.Unity.Elements.Runtime.Core.Models;
using Sirenix.OdinInspector;
using Debug = UnityEngine.Debug;
#if UNITY_EDITOR
using UnityEditor;
using ThreadPriority = System.Threading.ThreadPriority;
#endif
using UnityEngine;

namespace BriraDor.Unity.Elements.Editor
{
    [ExecuteInEditMode]
    public class Build : ScriptableObject
    {
        public bool IsBuilding => _building;
        
        [SerializeField, HideInInspector] private List<BuildTarget> _buildTargets = new List<BuildTarget>();
        [SerializeField, HideInInspector] private List<BuildTarget> _builtTargets = new List<BuildTarget>();
        
        // Windows
        [SerializeField, BoxGroup(PublishConst.kPlatformBox), HorizontalGroup(PublishConst.kPlatformBuildGroup), HorizontalGroup(PublishConst.kWindowsBuildGroup), ColorIf("@WinBuilt"), HideLabel, DisableIf("@_building || _locked"), PropertySpace(SpaceAfter=15)] public bool BuildForWindows = true;
        [SerializeField, HorizontalGroup(PublishConst.kWindowsBuildGroup), DisplayAsString, HideLabel, DisableIf("@_building || _locked"), PropertySpace(SpaceAfter=15)] public string WindowsTitle = "Windows";
        
        // Mac
        [SerializeField, HorizontalGroup(PublishConst.kMacBuildGroup), ColorIf("@MacBuilt"), HideLabel, DisableIf("@_building || _locked"), PropertySpace(SpaceAfter=15)] public bool BuildForMac = true;
        [SerializeField, HorizontalGroup(PublishConst.kMacBuildGroup), DisplayAsString, HideLabel, DisableIf("@_building || _locked"), PropertySpace(SpaceAfter=15)] public string MacTitle = "Mac";
        
        // IOS
        [SerializeField, HorizontalGroup(PublishConst.kIOSBuildGroup), ColorIf("@IOSBuilt"), HideLabel, DisableIf("@_building || _locked"), PropertySpace(SpaceAfter=15)] public bool BuildForIOS = true;
        [SerializeField, HorizontalGroup(PublishConst.kIOSBuildGroup), DisplayAsString, HideLabel, DisableIf("@_building || _locked"), PropertySpace(SpaceAfter=15)] public string IOSTitle = "IOS";
        
        // Android
        [SerializeField, HorizontalGroup(PublishConst.kAndroidBuildGroup), ColorIf("@AndroidBuilt"), HideLabel, DisableIf("@_building || _locked"), PropertySpace(SpaceAfter=15)] public bool BuildForAndroid = true;
        [SerializeField, HorizontalGroup(PublishConst.kAndroidBuildGroup), DisplayAsString, HideLabel, DisableIf("@_building || _locked"), PropertySpace(SpaceAfter=15)] public string AndroidTitle = "Android";

        [SerializeField, HideInInspector] private int WinBuilt;
        [SerializeField, HideInInspector] private int MacBuilt;
        [SerializeField, HideInInspector] private int IOSBuilt;
        [SerializeField, HideInInspector] private int AndroidBuilt;

        [SerializeField, HideInInspector] private BuildTarget _currentBuildTarget;

        [SerializeField, HideInInspector] private string _unityLaunchPath;
        [SerializeField, HideInInspector] private string _builderProjectPath;
        [SerializeField, HideInInspector] private string _packagePath;
        [SerializeField, HideInInspector] private string _baseBuildPath;

        [SerializeField, HideInInspector] public Node _node = new Node();
        [SerializeField, HideInInspector] private string _courseDirectoryPath = string.Empty;
        [SerializeField, HideInInspector] private bool _building;
        [SerializeField, HideInInspector] private bool _locked;

        [SerializeField, HideInInspector] private bool _buildFailed;
        [SerializeField, HideInInspector] private DateTime _buildStartTime;
        [SerializeField, HideInInspector] private string _logFilePath;
        
        public void Init(ref Node node)
        {
            _node = node;
            _courseDirectoryPath = CoursePathHelper.CoursePath(node.MetaData.IdString, false);
            _unityLaunchPath = EditorApplication.applicationPath;
            if (!string.IsNullOrEmpty(_courseDirectoryPath)) _courseDirectoryPath = _courseDirectoryPath.Substring("Assets".Length);
            if (!string.IsNullOrEmpty(_courseDirectoryPath)) _logFilePath = _courseDirectoryPath + "/.buildLog";
            DirectoryInfo projectDirectory =Directory.GetParent(Application.dataPath);
            if (projectDirectory != null && projectDirectory.Exists)
            {
                _builderProjectPath = projectDirectory.FullName + "/BuildProject/telrafen-unity-builder";
                _packagePath = Application.dataPath + _courseDirectoryPath + "/Prefabs/.temp/" + _node?.MetaData?.IdString + ".unitypackage";
                _logFilePath = Application.dataPath + _courseDirectoryPath;
                _baseBuildPath = Application.dataPath + _courseDirectoryPath + "/" + _node?.MetaData?.IdString + "_";
            }
            CleanPathsForBuilds();
        }

        public void Cleanup(System.Action onCompletion)
        {
            var currentBundles = Directory.GetFiles(CoursePathHelper.CoursePath(_node?.MetaData?.IdString, false) ?? "", "*.bundle");
            foreach (string bundle in currentBundles)
            {
                if (File.Exists(bundle))
                    File.Delete(bundle);
            }
            KillExistingProcesses();
            onCompletion?.Invoke();
        }

        #region Actions

        [OnInspectorGUI]
        void Progress()
        {
            if (_buildStartTime == DateTime.MinValue) return;
            
            GUILayout.BeginHorizontal();

            var time = DateTime.Now.Subtract( _buildStartTime);           
            string hourDisplay = time.Hours > 0 ? string.Format("Hours: {0} ", time.Hours) : string.Empty;
            string minuteDisplay = time.Minutes > 0 ? string.Format("Minutes: {0} ", time.Minutes) : string.Empty;
            string secondsDisplay = time.Seconds > 0 ? string.Format("Seconds: {0}", time.Seconds) : string.Empty;
            string timeStringDisplay = hourDisplay + minuteDisplay + secondsDisplay;
            
            GUILayout.Label("Building: " + _currentBuildTarget.ToString() + " \n" + timeStringDisplay);
           
            GUILayout.EndHorizontal();
        }

        
        private void SetBuildColor(BuildTarget target, bool success)
        {
            switch (target)
            {
                case BuildTarget.Android:
                    AndroidBuilt = success ? 1 : 2;
                    break;
                case BuildTarget.iOS:
                    IOSBuilt = success ? 1 : 2;
                    break;
                case BuildTarget.StandaloneWindows64:
                    WinBuilt = success ? 1 : 2;
                    break;
                case BuildTarget.StandaloneOSX:
                    MacBuilt = success ? 1 : 2;
                    break;
            }
        }
        
        private void CleanPathsForBuilds()
        {
            _unityLaunchPath = _unityLaunchPath.Replace("/", Path.DirectorySeparatorChar.ToString());
            _builderProjectPath = _builderProjectPath.Replace("/", Path.DirectorySeparatorChar.ToString());
            _packagePath = _packagePath.Replace("/", Path.DirectorySeparatorChar.ToString());
        }

        #region Start Build

        public async Task StartBuilds()
        {
            if (_building) return;
            _locked = true;
            try
            {
                KillExistingProcesses();
                CleanBuilderProject();
                PopulateBuildList();
                _builtTargets = CheckBuiltTargets();



                foreach (var buildTarget in _buildTargets)
                {
                    // Only build if not built
                    if(_builtTargets.Contains(buildTarget)) continue;
                    
                    _currentBuildTarget = buildTarget;

                    // build command

                    string args = $"-batchmode -projectPath \"{_builderProjectPath}\" -buildTarget {buildTarget.ToString()} -importPackage \"{_packagePath}\"";
                    args = args.Replace("/", Path.DirectorySeparatorChar.ToString());
                    StartingBuild();
                    var success = await ExecuteBuild(_unityLaunchPath, args);
                    EndingBuild();
                    if (success)
                    {
                        CopyBuild();
                    }
                    else
                    {
                        _buildFailed = true;
                        SetBuildColor(_currentBuildTarget, false);
                        continue;
                    }
                }
                _building = false;
                _locked = false;
            }
            catch (Exception e)
            {
                Debug.Log($"Build failed with exception {e}.");
                _buildFailed = true;
                _building = false;
                _locked = false;
            }
        }

        private void StartingBuild()
        {
            _building = true;
            _buildStartTime = DateTime.Now;
        }

        private void EndingBuild()
        {
            _building = false;
            _buildStartTime = DateTime.MinValue;
        }

        private void CopyBuild()
        {
            var cleanedPath = _builderProjectPath.Replace("\\", "/");
            string bundlePath = cleanedPath + "/Assets/Builds/" + _node?.MetaData?.IdString + "_" + _currentBuildTarget.ToString().ToLower() + ".bundle";

            if (File.Exists(bundlePath))
            {
                string fileName = Path.GetFileName(bundlePath);
                string copyDestinationPath = Application.dataPath + _courseDirectoryPath + "/" + fileName;
                bool copied = false;
                try
                {
                    File.Copy(bundlePath, copyDestinationPath, true);
                    copied = true;
                }
                catch (Exception e)
                {
                    copied = false;
                }
                
                if (copied)
                {
                    _builtTargets.Add(_currentBuildTarget);
                    SetBuildColor(_currentBuildTarget, true);
                }
                else
                {
                    _buildFailed = true;
                    SetBuildColor(_currentBuildTarget, false);
                }
            }
            else
            {
                _buildFailed = true;
                SetBuildColor(_currentBuildTarget, false);
            }
        }

        private List<BuildTarget> CheckBuiltTargets()
        {
            var cleanedPath = _builderProjectPath.Replace("\\", "/");
            return _buildTargets
                .Select(build => new { build = build, buildPath = cleanedPath + "/Assets/Builds/" + _node?.MetaData?.IdString + "_" + build.ToString() + ".bundle" })
                .Where(a => File.Exists(a.buildPath))
                .Select(a => a.build)
                .ToList();
        }     
        
        private void PopulateBuildList()
        {
            _buildTargets = new List<BuildTarget>();
            if(BuildForAndroid) _buildTargets.Add(BuildTarget.Android);
            if(BuildForMac) _buildTargets.Add(BuildTarget.StandaloneOSX);
            if(BuildForWindows) _buildTargets.Add(BuildTarget.StandaloneWindows64);
            if(BuildForIOS) _buildTargets.Add(BuildTarget.iOS);
        }
        
        private void CleanBuilderProject()
        {
            var assetsPath = _builderProjectPath + "/Assets";
            if (!Directory.Exists(assetsPath)) return;

            var builderAssetDirectory = new DirectoryInfo(assetsPath);
            
            foreach (var file in builderAssetDirectory.GetFiles())
            {
                var name = file.Name.ToLower();
                if (name.Contains("textmesh pro") || name.Contains("editor")) continue; // we need to always keep these
                
                FileUtil.DeleteFileOrDirectory(file.FullName);
            }
            foreach (var dir in builderAssetDirectory.GetDirectories())
            {
                var name = dir.Name.ToLower();
                if (name.Contains("textmesh pro") || name.Contains("editor")) continue;
                
                FileUtil.DeleteFileOrDirectory(dir.FullName);
            }
        }

        private void KillExistingProcesses()
        {

            var selfProcess = Process.GetCurrentProcess();
            var unityBuilderProcesses = Process.GetProcessesByName("Unity");

            foreach (Process unityInstance in unityBuilderProcesses)
            {
                if(selfProcess.Id == unityInstance.Id || unityInstance.Id != _processId) continue;
                
                _onCompletion = null;
                _processId = -1;
                unityInstance.Kill();
            }
            
        }
        
        #endregion

        #endregion

        #region Build
        
        private static TaskCompletionSource<bool> _onCompletion;
        private static int _processId;
        
        private static async Task<bool> ExecuteBuild(string unityLaunchPath, string launchCode)
        {
            try
            {
                _onCompletion = new TaskCompletionSource<bool>();
                await Task.Run(async () =>
                {
                    using (Process p = new Process())
                    {
                        p.StartInfo.FileName = unityLaunchPath;
                        p.StartInfo.Arguments = launchCode;
                        p.StartInfo.CreateNoWindow = true;
                        p.EnableRaisingEvents = true;
                        p.Exited += BuildProcessExited;
                        p.Start();
                        _processId = p.Id;
                        p.PriorityClass = ProcessPriorityClass.AboveNormal;
                        p.WaitForExit();
                    }
                    await _onCompletion.Task;

                    return;

                });

                return _onCompletion.Task.Result;
            }
            catch (Exception exception)
            {
                Debug.Log($"Build process failed with exception {exception}.");
                return false;
            }                    
        }

        private static void BuildProcessExited(object sender, EventArgs args)
        {
            var process = sender as Process;

            if (process == null)
                return;

            if (process.Id == _processId && process.HasExited && _onCompletion != null)
                _onCompletion.TrySetResult(process.ExitCode == 0);
        }      

        #endregion

    }
}
