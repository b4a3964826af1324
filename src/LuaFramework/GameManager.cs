/*
 * Takes the client from launch to a running Lua runtime through two coroutines that share this
 * object's fields. One copies or loads the packaged asset list, and every bundle it names, into
 * Util.dataPath. The other compares the version reported through CheckVersion with
 * AppConst.Version and, when the server's is newer, fetches the server asset list to replace the
 * Android package or download changed bundles. StartGame runs LuaManager only once both
 * bUpdateFinish and bExtractFinish are set, so whichever path ends last starts it. A separate path
 * downloads and loads per-game module bundles for a Lua callback, and all prompts return their
 * answer through isConfirmOk.
 */
using System;
using System.IO;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using LuaInterface;
using UnityEngine.Events;

namespace LuaFramework
{
    public class GameManager
    {
        /// <summary>
        /// Called by the initializer of inst. Instance field initializers such as BuildTimePath and
        /// bReBuild have already run, so CheckBuildTime sees bReBuild true and decides whether the
        /// files in Util.dataPath can be reused.
        /// </summary>
        private GameManager()
        {
            Screen.sleepTimeout = SleepTimeout.NeverSleep;
            Screen.fullScreen = true;
            Application.targetFrameRate = AppConst.GameFrameRate;
            CheckBuildTime();
        }


        /// <summary>
        /// 大版本是否更新
        /// </summary>
        public bool BigVersionUpdated { get; private set; }



        /// <summary>
        /// 记录版本服务器返回的版本信息
        /// </summary>
        public void CheckVersion(int bagVersion, int assetVersion, int size)
        {
            // The reply is applied inside the action queued through Main.inst.PendingAction, so
            // the flags read by OnUpdateResource are written from that queued action.
            Main.inst.PendingAction(() =>
            {
                Debug.LogError(string.Format("版本服务器。。。。。返回BigVersion={0}\tAssetsVersion={1}", bagVersion, assetVersion));

                // Zero or negative values for both versions count as a failed query, but failure
                // is recorded only while no response is known. Example: (0, 0, 0) before any
                // response sets versionServerFailed; the same reply after OnExtractResource set
                // versionServerResponsed changes nothing.
                if (bagVersion <= 0 && assetVersion <= 0)
                {
                    if (!versionServerResponsed)
                    {
                        versionServerFailed = true;
                    }
                    return;
                }


                // Setting this releases the wait loop in OnUpdateResource, which then compares
                // serverBagVersion with AppConst.Version and requests
                // AssetsList_{serverAssetVersion}.ini.
                versionServerResponsed = true;
                versionSize = size;

                serverBagVersion = bagVersion;
                serverAssetVersion = assetVersion;
            });
        }


        public static GameManager inst = new GameManager();

        #region LOAD-Time
        private static int tickTime = 0;
        private static int loadTime = 5000;//第一次，要比较久的时间
        static string loadTimePath = Util.dataPath + "loadTime.txt";

        /// <summary>
        /// Returns the previous load's duration in milliseconds from loadTime.txt, or 5000 when
        /// that file is absent, and starts the clock that EndLoadTime reads. Convert.ToInt32 throws
        /// if the file holds non-numeric text.
        /// </summary>
        public static int BeginLoadTime()
        {
            if (Util.HasFile(loadTimePath))
            {
                loadTime = Convert.ToInt32(Util.ReadFile(loadTimePath));
            }
            tickTime = Environment.TickCount;
            return GameManager.loadTime;
        }

        /// <summary>
        /// Saves the milliseconds since BeginLoadTime, so the next BeginLoadTime returns this run's
        /// duration; without a prior BeginLoadTime it measures from tickTime's initial zero.
        /// </summary>
        public static void EndLoadTime()
        {
            loadTime = Environment.TickCount - tickTime;
            Util.WriteFile(loadTimePath, loadTime.ToString());
        }

        /// <summary>
        /// GameManager is a plain class, so its coroutines are hosted on Main.inst and end with
        /// that object.
        /// </summary>
        Coroutine StartCoroutine(IEnumerator routine)
        {
            return Main.inst.StartCoroutine(routine);
        }

        void StopCoroutine(Coroutine routine)
        {
            Main.inst.StopCoroutine(routine);
        }
        #endregion
        /// <summary>
        /// 初始化游戏管理器
        /// </summary>
        public static void Start() { 
            // Android and any unlisted platform get 2, the macOS editor 3, iPhone 1; the 1 set
            // first survives only for iPhone because the final else overwrites it.
            myPlatformID = 1;
            if (Application.platform == RuntimePlatform.Android)
            {
                myPlatformID = 2;
            }
            else if (Application.platform == RuntimePlatform.OSXEditor)
            {
                myPlatformID = 3;
            }
            else if (Application.platform == RuntimePlatform.IPhonePlayer)
            {
                myPlatformID = 1;
            }
            else
            {
                myPlatformID = 2;
            }

            U8SDK.SDKWrapper.Instance.Init();
           // UpdateResource goes first so bUpdateFinish is false before extraction can report
           // success; its coroutine then idles until ExtractResource fills filesMap.
           inst.UpdateResource();
           inst.ExtractResource();
        }


        /// <summary>
        /// 指定第一次生成
        /// </summary>
        private void WriteResourceBuildTime()
        {   
            // Only the first game start after a fresh extraction writes the stamp; CheckBuildTime
            // deletes a stamp that no longer matches Timestamp, so a new build writes its own.
            if (!File.Exists(BuildTimePath))
                File.WriteAllText(BuildTimePath, Timestamp);
        }

        /// <summary>
        /// 找到要解压的地方
        /// </summary>
        void CheckBuildTime()
        {
            // bReBuild ends false only when buildtime.txt exists and holds exactly this build's
            // Timestamp, and then ExtractFile reuses files in Util.dataPath. A missing or
            // different stamp keeps it true, removes the stale stamp and makes ExtractFile copy
            // everything from Util.wwwPath again.
            if (bReBuild && File.Exists(BuildTimePath))
            {
                var firstBuildTime = File.ReadAllText(BuildTimePath);
                bReBuild = firstBuildTime != Timestamp;
                if (bReBuild)
                {
                    File.Delete(BuildTimePath);
                }
            }
            if (bReBuild)
            {
                Directory.CreateDirectory(Util.dataPath);
                Util.Log("ExtractFileTo " + Util.dataPath);
            }
        }

        void StartGame()
        {
            // The earlier of the update and extraction paths returns here and the later one starts
            // Lua; the stamp is written first so the next launch can skip re-copying.
            if (!bUpdateFinish||!bExtractFinish) return;
            WriteResourceBuildTime();
            LuaManager.inst.Start();
        }
#region Audio-AssetBundle
        public void SetBRebuild(bool rebuild)
        {
            this.bReBuild = rebuild;
        }

        /// <summary>
        /// Re-extracts the named files one after another, then calls the Lua callback; names
        /// failing ExtractFile's extension or folder checks only wait a frame.
        /// </summary>
        public void ReloadAssetBundles(string[] table, LuaFunction completeCallback)
        {
            StartCoroutine(doLoadAssetBundle(table, completeCallback));
        }

        IEnumerator doLoadAssetBundle(string[] table, LuaFunction comp)
        {
            foreach (var file in table)
            {
                yield return ExtractFile(file);
            }

            // Download state is cleared only when a callback was given.
            if (comp != null)
            {
                comp.Call();
                StopLoadRoutine();
            }
        }

        /// <summary>
        /// Drops the server list request, last bundle load request, parsed asset list and its text;
        /// anything reading filesMap afterwards, such as MakeUrl or OnUpdateResource, needs it
        /// rebuilt first.
        /// </summary>
        private void StopLoadRoutine()
        {
            this.filesWWW = null;
            this.abRequest = null;
            this.filesMap = null;
            this.filesContent = null;
        }

        void ExtractResource()
        {
            Util.Log("--------ExtractResource Begin");
            // The handle is kept so OnUpdateResource can stop extraction when it switches to
            // installing a new Android package.
            extraRoutine = StartCoroutine(OnExtractResource());
        }

        void ExtractResourceFinish(bool bOk)
        {
            Util.Log("-------ExtractResource Finish " + bOk);
            // Marked finished even on failure so OnUpdateResource can stop waiting, but only
            // success starts the game; ExtractFile reports false before offering a retry, and a
            // later success call still reaches StartGame.
            bExtractFinish = true;
            if (bOk)
            {
                // filesWWW is non-null only while OnUpdateResource is fetching the server list, so
                // this logs that extraction ended before that request did.
                if (filesWWW != null)
                {
                    Util.Log("do not wait update resource!");
                }
                StartGame();
            }
        }

        IEnumerator OnExtractResource()
        {
            // Reads AssetsList.ini into filesContent, from Util.dataPath when it can be reused or
            // else from Util.wwwPath; a null filesContent afterwards means no list was found and
            // extraction reports failure.
            yield return ExtractFile("AssetsList.ini", true);
            if (filesContent != null)
            {
                Util.Log("----------------filesContent:" + filesContent);
                filesMap = LoadFilesMap(filesContent);
                // Marking a response here lets OnUpdateResource continue once the local list is
                // parsed even if CheckVersion has not yet been called, in which case
                // serverBagVersion is still -1.
                if (!versionServerResponsed)
                {
                    versionServerResponsed = true;
                }
                // Every key is passed, including entries such as AssetsUrl or AssetsVersion;
                // ExtractFile lets names without AppConst.ExtName or .mp4 through after one frame.
                foreach (var de in filesMap)
                {
                    Util.Log("----------------item:" + de.ToString());
                    yield return ExtractFile(de.Key);
                }
                // Waits for any open prompt, such as a retry raised during extraction, to close
                // before reporting completion.
                while (Main.inst.isShowMsgBox)
                {
                    yield return new WaitForEndOfFrame();
                }
            }
            ExtractResourceFinish(filesContent != null);
            yield return new WaitForEndOfFrame();
        }

        /// <summary>
        /// Splits on '\n' and keeps only lines with exactly one '='; the value is trimmed but the
        /// key is not. When the value has exactly two comma-separated fields only the first is
        /// kept. Example: "ui=abc,120\r" gives map["ui"] = "abc" and "AssetsVersion=7" gives "7". A
        /// repeated key keeps its last value.
        /// </summary>
        Dictionary<string, string> LoadFilesMap(string content)
        {
            Dictionary<string, string> map = new Dictionary<string, string>();
            string[] lines = content.Split('\n');
            for (int i = 0; i < lines.Length; i++)
            {
                string[] arr = lines[i].Split('=');
                if (arr.Length == 2)
                {
                    string[] values = arr[1].Trim().Split(',');
                    if (values.Length == 2)
                    {
                        map[arr[0]] = values[0].Trim();
                    }
                    else
                    {
                        map[arr[0]] = arr[1].Trim();
                    }
                }
            }
            return map;
        }

        string MakeUrl(string name)
        {
            // Needs an AssetsUrl entry in filesMap, else the indexer throws KeyNotFoundException.
            // The v query is local time to the second as 14 digits, so requests in different
            // seconds use different URLs.
            string assetsUrl = filesMap["AssetsUrl"];
            string version = DateTime.Now.ToString("yyyyMMddHHmmss");
            return assetsUrl + name + "?v=" + version;
        }

        /// <summary>
        /// Waits for any open box, then shows one with OK and cancel actions and polls each frame
        /// until one fires. The answer is left in the shared isConfirmOk, reset to false first, so
        /// callers must read it right after this yields and before another prompt runs.
        /// </summary>
        IEnumerator NeedConfirm(string tip)
        {
            while (Main.inst.isShowMsgBox)
            {
                yield return new WaitForEndOfFrame();
            }
            bool bWait = true;
            isConfirmOk = false;
            Util.Log("show comfirm " + tip);
            Main.inst.ShowMsgBox(tip, new UnityAction(() =>
            {
                bWait = false;
                isConfirmOk = true;
                Util.Log("user comfirm ok!");
            }), new UnityAction(() =>
            {
                bWait = false;
                Util.Log("user comfirm cancel!");
            }));
            while (bWait)
            {
                yield return new WaitForEndOfFrame();
            }
        }

        IEnumerator NoWifiConfirm(bool bForce = false)
        {
            // Defaults to true so callers proceed on Wi-Fi or after an earlier agreement; the
            // prompt appears only on a non-Wi-Fi network before the user has agreed.
            isConfirmOk = true;
            if (!isNoWifiConfirmOk && !Util.IsWifi)
            {
                Util.Log("no wifi");
                // Forced mode quits on cancel; otherwise cancel only leaves isConfirmOk false for
                // the caller to skip its download.
                if (bForce)
                {
                    yield return NeedConfirm(noWifiTip + exitTip);
                    if (!isConfirmOk)
                    {
                        Application.Quit();
                        yield break;
                    }
                }
                else
                {
                    yield return NeedConfirm(noWifiTip + cancelTip);
                }
                // An accepted prompt is remembered for the session; a cancelled one is asked again
                // next time.
                isNoWifiConfirmOk = isConfirmOk;
            }
        }

        IEnumerator DownloadFile(string name, string ext = "", MessageFunc onComplete = null, MessageFunc onProgress = null)
        {
            // Fetches from the AssetsUrl-based address built by MakeUrl into Util.dataPath + name
            // + ext; the update paths pass ".temp" so the download lands beside the current file
            // until renamed.
            yield return ThreadManager.DownloadFile(MakeUrl(name), Util.dataPath + name + ext, onComplete, onProgress);
        }


        /// <summary>
        /// Loads one bundle into ResourceManager or, with isFiles, reads the asset list into
        /// filesContent. Unless isFiles, names must end in AppConst.ExtName or .mp4, and all must
        /// resolve inside Util.dataPath, else only a frame passes. With bReBuild false a local copy
        /// is loaded; otherwise the packaged copy is read and saved, and one missing from both is
        /// downloaded after a forced network prompt. A bundle that still fails makes the user retry
        /// or quit.
        /// </summary>
        IEnumerator ExtractFile(string name, bool isFiles = false)
        {
            if ((isFiles || name.EndsWith(AppConst.ExtName) || name.EndsWith(".mp4")) && IsUnderFolder(Util.dataPath, name))
            {
                AssetBundle bundle = null;
                string filePath = Util.dataPath + name;
                Util.Log("======================ExtractFile " + name);
                if (!bReBuild && Util.HasFile(filePath))
                {///是否有此文件
                    if (isFiles)
                    {
                        filesContent = System.IO.File.ReadAllText(filePath);
                    }
                    else
                    {
                        // Unity refuses to load a bundle that is already loaded, so any bundle
                        // registered under this name is unloaded first.
                        ResourceManager.UnloadBundle(name);
                        Util.Log("======================1111Util.dataPath + name:" + Util.dataPath + name);
                        abRequest = AssetBundle.LoadFromFileAsync(Util.dataPath + name);
                        yield return abRequest;
                        bundle = abRequest.assetBundle;
                        // A local file that will not load is deleted and extraction recurses; with
                        // the file gone the recursive call takes the Util.wwwPath branch. isFiles
                        // is then set so the registration block below is skipped, because the
                        // recursive call has already registered the bundle or handled its failure.
                        if (bundle == null)
                        {
                            Util.RemoveFile(filePath);
                            yield return ExtractFile(name, false);
                            isFiles = true;
                        }
                    }
                }
                else
                {
                    // Reached when rebuilding or when no local copy exists; the packaged copy
                    // under Util.wwwPath is the source.
                    WWW www = new WWW(Util.wwwPath + name);
                    yield return www;
                    if (isFiles)
                    {
                        // An empty packaged list leaves filesContent as it was.
                        if (!string.IsNullOrEmpty(www.text))
                        {
                            filesContent = www.text;
                            System.IO.File.WriteAllText(Util.dataPath + name, filesContent);
                        }
                    }
                    else if (www.assetBundle != null)
                    {
                        // The raw bytes go to Util.dataPath so later launches with a matching
                        // build stamp load from there.
                        System.IO.File.WriteAllBytes(Util.dataPath + name, www.bytes);
                        yield return new WaitForEndOfFrame();
                        bundle = www.assetBundle;
                    }
                    else
                    {
                        Util.LogError("ExtractFile not find " + name);
                        // Cancelling this forced prompt on a non-Wi-Fi network quits; after
                        // confirmation the file is fetched from the AssetsUrl server into
                        // Util.dataPath and loaded from disk.
                        yield return NoWifiConfirm(true);
                        if (isConfirmOk)
                        {
                            MessageCenter.Post("RunProgress", "正在下载更新...");
                            yield return DownloadFile(name);
                            AssetBundleCreateRequest req = AssetBundle.LoadFromFileAsync(Util.dataPath + name);
                            yield return req;
                            bundle = req.assetBundle;
                        }
                    }
                    www.Dispose();
                }
                if (!isFiles)
                {
                    if (bundle != null)
                    {
                        ResourceManager.AddBundle(name, bundle, false);

                    }
                    else
                    {
                        Util.LogError("ExtractFile no bundle " + name);
                        // Extraction is reported failed before the prompt so OnUpdateResource can
                        // stop waiting; a confirmed retry repeats this name's whole extraction,
                        // and cancel quits.
                        ExtractResourceFinish(false);
                        yield return NeedConfirm(errorTip);
                        if (isConfirmOk)
                        {
                            yield return ExtractFile(name);
                        }
                        else
                        {
                            Application.Quit();
                            yield break;
                        }
                    }
                }
            }
            yield return new WaitForEndOfFrame();
        }

        /**====================升级程序========================= */
        void UpdateResource()
        {
            Util.Log("UpdateResource Begin");
            // Cleared before the coroutine starts so StartGame also waits for this path.
            this.bUpdateFinish = false;
            StartCoroutine(OnUpdateResource());
        }
        void UpdateResourceFinish(bool bOk)
        {
            Util.Log("UpdateResource Finish " + bOk);
            // Only the first report counts; later calls are ignored whatever their result.
            if (!bUpdateFinish)
            {
                bUpdateFinish = true;
                StartGame();
            }
        }
        IEnumerator OnUpdateResource()
        {
            // Waits for OnExtractResource to parse the local list; the next line then needs an
            // integer AssetsVersion entry, or int.Parse throws.
            while (filesMap.Count == 0)
            {
                yield return new WaitForEndOfFrame();
            }
            int currentAssetsVersion = int.Parse(this.filesMap["AssetsVersion"]);
            // Released by CheckVersion or by OnExtractResource after it parses the local list.
            while (!versionServerResponsed)
            {
                yield return new WaitForEndOfFrame();
            }

            if (versionServerFailed)
            {
                Util.Log(" 获取版本服务器的值失败了，直接进入游戏吧");
                UpdateResourceFinish(false);
                yield break;
            }

            bool BigVersionNeedsUpdate = serverBagVersion > AppConst.Version;
            this.BigVersionUpdated = BigVersionNeedsUpdate;

            // Assets are only updated when the server package version exceeds AppConst.Version, so
            // past this check BigVersionNeedsUpdate is always true. Example: local 3 and server 3
            // finish here; server 4 goes on.
            if (serverBagVersion <= AppConst.Version) //无 ref资源没有更新
            {
                UpdateResourceFinish(false);
                yield break;
            }

            // Example: serverAssetVersion 12 requests AssetsList_12.ini under AssetsUrl with the
            // time query appended.
            string filesUrl = MakeUrl("AssetsList_" + serverAssetVersion + ".ini");//服务器上的文件
            Util.LogError("-----UpdateResource filesUrl:" + filesUrl);
            WWW www = null;
            while (true)
            {
                www = new WWW(filesUrl);
                // Set only while the request is in flight, which ExtractResourceFinish checks.
                filesWWW = www;
                yield return www;
                Debug.Log("Get text on server:" + www.text);
                filesWWW = null;
                if (!string.IsNullOrEmpty(www.error))
                {
                    Util.LogError("UpdateResource files.txt error!");
                    // On Android the user may retry, which loops back for a new request, or quit;
                    // iPhone and Windows players give up and start with current assets. On any
                    // other platform an error falls through without a break, so the loop requests
                    // again.
                    if (Application.platform == RuntimePlatform.Android)
                    {
                        if (BigVersionNeedsUpdate)
                        {
                            yield return NeedConfirm(updateServerConnError + exitTip);
                            if (!isConfirmOk)
                            {
                                Application.Quit();
                                yield break;
                            }
                        }
                        else
                        {
                            UpdateResourceFinish(false);
                            yield break;
                        }
                    }
                    else if (Application.platform == RuntimePlatform.IPhonePlayer)
                    {
                        UpdateResourceFinish(false);
                        yield break;
                    }
                    else if (Application.platform == RuntimePlatform.WindowsPlayer)
                    {
                        UpdateResourceFinish(false);
                        yield break;
                    }
                }
                else
                {
                    break;
                }
            }
            // The server list is only compared once extraction is done, so filesMap and the loaded
            // bundles reflect the local state.
            while (!bExtractFinish)
            {
                yield return new WaitForEndOfFrame();
            }
            Dictionary<string, string> map = LoadFilesMap(www.text);///到额服务器上的文件

            // On Android a newer package version replaces the whole app, fetched from the list's
            // VersionUrl into apk/version_{serverBagVersion}.apk under Util.userPath. Extraction
            // and the progress bar are stopped, and this branch never starts the game: it installs
            // and quits, quits, or keeps retrying.
            if (BigVersionNeedsUpdate && Application.platform == RuntimePlatform.Android)
            {
                appAddr = map["VersionUrl"];
                string apkPath = Util.userPath + "apk/version_" + serverBagVersion + ".apk";
                Debug.LogError("---------apkPath:" + apkPath);
                Debug.LogError("---------apk整包下载url:" + appAddr);
                if (!Util.HasFile(apkPath))
                {
                    Util.CreateDirectory(apkPath);
                    StopCoroutine(extraRoutine);
                    MessageCenter.Post("StopProgress", null); //关闭进度条
                    APKDownloadProgress apkPro = new APKDownloadProgress();

                    yield return NeedConfirm(newVersionApk + exitTip);
                    // Loops until the package is on disk or the user cancels; isConfirmOk holds
                    // the last answer, so a confirmed retry downloads again.
                    while (true)
                    {
                        if (isConfirmOk)
                        {
                            yield return ThreadManager.DownloadFile(appAddr, apkPath, new MessageFunc(apkPro.CompleteFunc), new MessageFunc(apkPro.ProgressFunc));
                            if (Util.HasFile(apkPath))
                            {
                                Client.InstallAPK(apkPath);
                                Application.Quit();
                                yield break;
                            }
                            else
                            {
                                yield return NeedConfirm(apkFailRetry);
                                if (!isConfirmOk)
                                {
                                    Application.Quit();
                                    yield break;
                                }
                            }
                        }
                        else
                        {
                            Application.Quit();
                            yield break;
                        }
                    }
                }
                else if (Util.HasFile(apkPath))
                {
                    // An already downloaded package is offered for install, and the app quits
                    // whether or not the user accepts.
                    StopCoroutine(extraRoutine);
                    MessageCenter.Post("StopProgress", null); //关闭进度条
                    //提示安装
                    yield return NeedConfirm(installTip + exitTip);
                    if (isConfirmOk)
                    {
                        Client.InstallAPK(apkPath);
                    }

                    Application.Quit();
                }

                yield break;
            }
            // Identical text to the local list skips the diff and counts as a successful update.
            if (filesContent == www.text)
            {
                Util.Log("resource no update! == text");
                UpdateResourceFinish(true);
                yield break;
            }
            List<string> needDownloadFiles = new List<string>();
            List<string> failDownloadFiles = new List<string>();
            // Server names carry a suffix after an underscore that local files lack, e.g.
            // "ui_5"+ExtName is stored as "ui"+ExtName. A file is fetched when that local file is
            // missing, the local list lacks the trimmed key, or the listed values differ; names
            // resolving outside Util.dataPath are skipped.
            foreach (var de in map)
            {
                string name = de.Key;
                if (name.EndsWith(AppConst.ExtName))
                {
                    string local_name = TrimFromUnderscore(name);
                    if (!IsUnderFolder(Util.dataPath, name) || !IsUnderFolder(Util.dataPath, local_name))
                    {
                        Util.LogError("UpdateResource invalid file name " + name);
                        continue;
                    }
                    if (!File.Exists(Util.dataPath + local_name) ||
                        !filesMap.ContainsKey(local_name) || de.Value != filesMap[local_name])
                        needDownloadFiles.Add(name);
                }
            }
            Debug.Log("need redownload files count is :" + needDownloadFiles.Count);
            if (needDownloadFiles.Count > 0)
            {
                // Not forced: declining on mobile data skips the update and the game starts with
                // current assets.
                yield return NoWifiConfirm();
                if (isConfirmOk)
                {
                    ABDownloadProgress pro = new ABDownloadProgress();
                    MessageFunc dling = new MessageFunc(pro.MessageFunc);
                    MessageFunc comp = new MessageFunc(pro.CompleteFunc);

                    pro.totalCount = needDownloadFiles.Count;

                    yield return DownloadFiles(needDownloadFiles, failDownloadFiles, pro, comp, dling);

                    Debug.Log("fail redownload files count is :" + failDownloadFiles.Count);
                    // Any failed download ends the update before renaming, so the old bundles and
                    // local list stay and the next launch diffs again.
                    if (failDownloadFiles.Count > 0)
                    {
                        UpdateResourceFinish(false);
                        yield break;
                    }

                    foreach (var name in needDownloadFiles)
                    {
                        string localfile = Util.dataPath + name;

                        // Renames name.temp to the trimmed local name; the check after it catches
                        // a rename that did not take place.
                        Util.RenameFile(localfile + ".temp", Util.dataPath + TrimFromUnderscore(name));

                        if (!Util.HasFile(Util.dataPath + TrimFromUnderscore(name)))
                        {
                            Util.Log("UpdateResource not find " + localfile);
                            UpdateResourceFinish(false);
                            yield break;
                        }
                    }

                    // Makes ExtractFile load the renamed files from Util.dataPath instead of
                    // re-copying packaged ones.
                    bReBuild = false;

                    foreach (var name in needDownloadFiles)
                    {
                        yield return ExtractFile(TrimFromUnderscore(name));
                    }
                }
                else
                {
                    UpdateResourceFinish(false);
                    yield break;
                }
            }
            // The rewritten list is saved only after every download and rename succeeded, so an
            // interrupted update leaves the old list and the diff repeats next launch.
            byte[] ini = TrimNewIni(www.text);
            if (ini != null && ini.Length > 0)
            {
                File.WriteAllBytes(Util.dataPath + "AssetsList.ini", ini);
                UpdateResourceFinish(true);
            }
            else
            {
                UpdateResourceFinish(false);
            }
            yield return new WaitForEndOfFrame();
        }


        /// <summary>
        /// pro.current is the count of files finished before the one now downloading; a file counts
        /// as failed when the completion callback leaves a non-empty pro.error.
        /// </summary>
        IEnumerator DownloadFiles(List<string> needDownloadFiles, List<string> failDownloadFiles, ABDownloadProgress pro, MessageFunc onComp, MessageFunc onPro)
        {
            int abDownloaded = 0;
            foreach (var name in needDownloadFiles)
            {
                pro.current = abDownloaded;
                yield return DownloadFile(name, ".temp", onComp, onPro);
                if (!string.IsNullOrEmpty(pro.error))
                {
                    failDownloadFiles.Add(name);
                }
                else
                {
                    abDownloaded++;
                }
            }
        }

        /// <summary>
        /// Keeps the text before the first underscore and appends AppConst.ExtName, e.g.
        /// "a_b_3"+ExtName becomes "a"+ExtName. A name without an underscore makes IndexOf return
        /// -1 and Substring throw ArgumentOutOfRangeException.
        /// </summary>
        private string TrimFromUnderscore(string input)
        {
            return input.Substring(0, input.IndexOf('_')) + AppConst.ExtName;
        }

        /// <summary>
        /// Resolves both to absolute paths and requires the file to start with the root plus a
        /// separator, so "../x" or an absolute path elsewhere is rejected and a sibling "data2"
        /// does not pass for "data". Example: root /r/data and "../data2/x" give /r/data2/x,
        /// lacking /r/data/. Comparison is ordinal, and any exception from path handling counts as
        /// outside.
        /// </summary>
        private static bool IsUnderFolder(string folder, string name)
        {
            try
            {
                string root = Path.GetFullPath(string.IsNullOrEmpty(folder) ? "." : folder);
                if (!root.EndsWith(Path.DirectorySeparatorChar.ToString()) && !root.EndsWith(Path.AltDirectorySeparatorChar.ToString()))
                    root += Path.DirectorySeparatorChar;
                string full = Path.GetFullPath(Path.Combine(root, name));
                return full.StartsWith(root, StringComparison.Ordinal);
            }
            catch (Exception)
            {
                return false;
            }
        }


        /// <summary>
        /// Rewrites the server list for local storage: keys whose value has exactly two comma
        /// fields are renamed through TrimFromUnderscore, AssetsVersion is set to
        /// serverAssetVersion, and other lines are kept trimmed. Example: "x_4"+ExtName+"=h,9"
        /// becomes "x"+ExtName+"=h,9".
        /// </summary>
        byte[] TrimNewIni(string input)
        {
            using (MemoryStream ms = new MemoryStream())
            {
                using (StreamWriter sw = new StreamWriter(ms))
                {
                    string[] lines = input.Split('\n');
                    for (int i = 0; i < lines.Length; i++)
                    {
                        string[] arr = lines[i].Split('=');
                        if (arr.Length == 2)
                        {
                            var key = arr[0].Trim();
                            var value = arr[1].Trim();
                            var values = value.Split(',');
                            if (values.Length == 2)
                            {
                                sw.WriteLine(TrimFromUnderscore(key) + "=" + value);
                            }
                            else if (key == "AssetsVersion")
                            {
                                sw.WriteLine(key + "=" + serverAssetVersion);
                            }
                            else
                            {
                                sw.WriteLine(lines[i].Trim());
                            }
                        }
                        else
                        {
                            sw.WriteLine(lines[i].Trim());
                        }
                    }
                }
                // Read after the writer's using block, whose disposal flushes the buffered text;
                // MemoryStream.ToArray still works on the closed stream.
                return ms.ToArray();
            }
        }

        void OnDestroy()
        {
            LuaManager.inst.Close();
            Util.Log("~GameManager was destroyed");
        }

        /// <summary>
        /// The callback sits in a static field, so starting another module download redirects the
        /// earlier one's reports. It receives 0 and completion fractions as numbers, and "start",
        /// "noupdate" or "noRemoteCfg" as the outcome.
        /// </summary>
        public static void DownloadGameModule(string gameName, string downloadUrl, LuaFunction callback)
        {
            AppInfo.moduleName = gameName;
            Util.LogError("--------------------gameName:" + gameName);
            Util.LogError("--------------------downloadUrl:" + downloadUrl);
            startCllback = callback;

            Main.inst.StartCoroutine(inst.OnDownloadGameModule(gameName, downloadUrl));
        }


        IEnumerator OnDownloadGameModule(string gameName, string downloadUrl)
        {
            // Example: gameName "G" and downloadUrl "U/" fetch "U/G/GAssetsList.ini", and the
            // local copy is Util.dataPath + "G/GAssetsList.ini".
            string cfgName = gameName + "AssetsList.ini";
            string moduleDownloadUrl = downloadUrl + gameName + "/";
            string remoteCfgUrl = moduleDownloadUrl + cfgName;
            //---------远程配置
            WWW remoteWWW = new WWW(remoteCfgUrl);
            yield return remoteWWW;

            if (!string.IsNullOrEmpty(remoteWWW.text))
            {
                remoteModuleFilesContent = remoteWWW.text;
                remoteModuleFilesMap = LoadFilesMap(remoteModuleFilesContent);
            }
            else
            {
                Util.LogError("---------------获取服务器配置文件出错，请检查网络！！！");
                startCllback.Call("noRemoteCfg");
                yield break;
            }

            // Text with no valid key=value line also reports noRemoteCfg.
            if (remoteModuleFilesMap.Count <= 0)
            {
                startCllback.Call("noRemoteCfg");
                yield break;
            }

            //---------本地配置

            string localCfgUrl = string.Concat(Util.dataPath, gameName, "/", cfgName);
            // Without a local config, localModuleFilesMap keeps whatever an earlier call loaded.
            if (Util.HasFile(localCfgUrl))
            {
                localModuleFilesContent = File.ReadAllText(localCfgUrl);
                localModuleFilesMap = LoadFilesMap(localModuleFilesContent);
                Util.LogError("-----本地配置文件localModuleFilesContent:" + localModuleFilesContent);
            }
            else
            {
                Util.LogError("---------------本地无配置文件，需要下载资源");
            }

            List<string> needDownloadFiles = new List<string>();
            List<string> failDownloadFiles = new List<string>();
            //---------------对比配置---------------------
            if (!Util.HasFile(localCfgUrl))
            {
                // With no local config every bundle under the module folder is fetched; otherwise
                // one is fetched when its file is missing, the local config lacks it, or its value
                // differs.
                foreach (var de in remoteModuleFilesMap)
                {
                    string name = de.Key;
                    if (name.EndsWith(AppConst.ExtName) && IsUnderFolder(Util.dataPath + gameName, name))
                    {
                        needDownloadFiles.Add(name);
                    }
                }
            }
            else
            {
                foreach (var de in remoteModuleFilesMap)
                {
                    string name = de.Key;
                    if (name.EndsWith(AppConst.ExtName) && IsUnderFolder(Util.dataPath + gameName, name))
                    {
                        if (!File.Exists(Util.dataPath + gameName + "/" + name) ||
                            !localModuleFilesMap.ContainsKey(name) || de.Value != localModuleFilesMap[name])
                        {
                            needDownloadFiles.Add(name);
                        }
                    }
                }
            }

            Debug.LogError("--------need download files count is :" + needDownloadFiles.Count);

            if (needDownloadFiles.Count > 0)
            {
                // Both the network prompt and a general update prompt must be accepted; either
                // cancel reports noRemoteCfg.
                yield return NoWifiConfirm();
                if (isConfirmOk)
                    yield return NeedConfirm("需要更新资源， 是否更新？");
                if (isConfirmOk)
                {
                    ABDownloadProgress pro = new ABDownloadProgress();
                    pro.totalCount = needDownloadFiles.Count;

                    //-----------------------下载-------------------------
                    yield return DownloadModuleFiles(moduleDownloadUrl, gameName, needDownloadFiles, failDownloadFiles, pro);

                    if (failDownloadFiles.Count > 0)
                    {
                        Debug.LogError("---------有资源下载失败 :" + failDownloadFiles.Count);
                        startCllback.Call("noRemoteCfg");
                        yield break;
                    }

                    foreach (var name in needDownloadFiles)
                    {
                        string localfile = Util.dataPath + gameName + "/" + name;

                        Util.RenameFile(localfile + ".temp", localfile);

                        if (!Util.HasFile(localfile))
                        {
                            Util.LogError("----UpdateResource not find " + localfile);
                            startCllback.Call("noRemoteCfg");
                            yield break;
                        }


                        yield return ModuleExtractFile(gameName, name);

                    }

                    // The config is written only after every file was renamed and loaded, so a
                    // failure keeps the old one and the next call diffs again.
                    File.WriteAllText(localCfgUrl, remoteModuleFilesContent);
                    Debug.LogError("---------热更成功------- :");
                    startCllback.Call("start");
                }
                else
                {
                    startCllback.Call("noRemoteCfg");
                    yield break;
                }
            }
            else
            {
                Debug.LogError("---------没有更新-----------");

                // With nothing to download, the bundles named in the local config are loaded; keys
                // without AppConst.ExtName are skipped by ModuleExtractFile.
                foreach (var de in localModuleFilesMap)
                {
                    Util.LogError("--------noupdate--------item:" + de.ToString());
                    yield return ModuleExtractFile(gameName, de.Key);
                }

                startCllback.Call("noupdate");
            }

            yield return null;
        }


        IEnumerator DownloadModuleFiles(string moduleDownloadUrl, string gameName, List<string> needDownloadFiles, List<string> failDownloadFiles, ABDownloadProgress pro)
        {
            // Reports 0 first, then after each successful file the fraction done, e.g. 3 of 4
            // sends 0.75; failed files send nothing.
            startCllback.Call(0);
            int abDownloaded = 0;
            MessageFunc comp = new MessageFunc(pro.CompleteFunc);
            foreach (string name in needDownloadFiles)
            {
                pro.current = abDownloaded;
                yield return DownloadModuleFile(moduleDownloadUrl, gameName, name, ".temp", comp);
                if (!string.IsNullOrEmpty(pro.error))
                {
                    failDownloadFiles.Add(name);
                }
                else
                {
                    abDownloaded++;
                    float process = (float)abDownloaded / needDownloadFiles.Count;
                    startCllback.Call(process);
                }
            }
        }

        IEnumerator DownloadModuleFile(string moduleDownloadUrl, string gameName, string name, string ext = "", MessageFunc onComplete = null)
        {
            // No per-byte progress handler is passed.
            yield return ThreadManager.DownloadFile(moduleDownloadUrl + name, Util.dataPath + gameName + "/" + name + ext, onComplete, null);
        }


        /// <summary>
        /// Unloads and reloads a module bundle from Util.dataPath/gameName; a missing file or
        /// unloadable bundle is only logged, with no retry, so the caller carries on and still
        /// reports its outcome.
        /// </summary>
        IEnumerator ModuleExtractFile(string gameName, string fileName)
        {
            if (fileName.EndsWith(AppConst.ExtName))
            {
                AssetBundle bundle = null;
                string filePath = Util.dataPath + gameName + "/" + fileName;
                if (Util.HasFile(filePath))
                {
                    Util.LogError("--------ModuleExtractFile-------filePath:" + filePath);
                    ResourceManager.UnloadBundle(fileName);

                    AssetBundleCreateRequest req = AssetBundle.LoadFromFileAsync(filePath);
                    yield return req;
                    bundle = req.assetBundle;
                    if (bundle == null)
                    {
                        Util.LogError("--------ModuleExtractFile-----------bundle is null:" + fileName);
                    }
                }
                else
                {
                    Util.LogError("--------ModuleExtractFile-----------本地不存在:" + fileName);
                }

                if (bundle != null)
                {
                    // Registered with true, where the main ExtractFile passes false.
                    ResourceManager.AddBundle(fileName, bundle,true);
                }
            }
        }
        /// <summary>
        /// Receives the package download's result and percent progress; the completion callback
        /// expects a ThreadDownloadFile as first argument and the progress callback a boxed int.
        /// </summary>
        internal class APKDownloadProgress
        {
            public string error { get; set; }
            public void CompleteFunc(params object[] args)
            {
                ThreadDownloadFile file = args[0] as ThreadDownloadFile;
                error = file.error; // 错误信息
            }
            public void ProgressFunc(params object[] args)
            {
                var progress = (int)args[0];
                MessageCenter.Post("RunProgress", "程序包下载中... " + progress + "%");
            }
        }


        /// <summary>
        /// One instance serves all bundle downloads of an update: error holds the latest completed
        /// file's error, and progress text is "(current/total) percent", e.g. current 2, totalCount
        /// 5 and 40 give "(2/5) 40%".
        /// </summary>
        internal class ABDownloadProgress
        {
            public int totalCount;
            public int current;
            public string error;

            public void CompleteFunc(params object[] args)
            {
                ThreadDownloadFile file = args[0] as ThreadDownloadFile;
                error = file.error; // 错误信息
            }

            public void MessageFunc(params object[] args)
            {
                int progress = (int)args[0];
                MessageCenter.Post("RunProgress", "正在下载更新... (" + current + "/" + totalCount + ") " + progress + "%");
            }
        }
#endregion
        #region 成员变量
        /// <summary>
        /// Set once extraction ends, successfully or not; OnUpdateResource waits on it before
        /// diffing.
        /// </summary>
        bool bExtractFinish = false;
        /// <summary>
        /// 资源更新配置信息
        /// </summary>
        string filesContent;

        /// <summary>
        /// Non-null only during the server list request in OnUpdateResource.
        /// </summary>
        WWW filesWWW = null;
        const string noWifiTip = "当前处于非wifi网络环境下，下载更新可能产生流量，是否确定继续？";
        const string exitTip = "\n（取消则退出游戏）";
        const string cancelTip = "\n（取消则放弃更新）";
        const string errorTip = "下载更新失败！请检查网络设置，是否确认重试？\n（取消则退出游戏）";
        const string installTip = "新版本已经下载完成，是否立即更新？";
        const string newVersionApk = "有新版本程序，是否马上下载安装？";
        const string apkFailRetry = "新版本程序下载失败，是否确认重试？\n（取消则退出游戏）";
        const string versionServerConnError = "连接版本服务器失败，是否确认重试？\n（取消则退出游戏）";
        const string updateServerConnError = "连接更新服务器失败，是否确认重试？";
        /// <summary>
        /// Compared with buildtime.txt by CheckBuildTime and written by WriteResourceBuildTime.
        /// </summary>
        const string Timestamp = ResBuildTime.BuildTime;

        /// <summary>
        /// Parsed local asset list; empty until OnExtractResource fills it, which OnUpdateResource
        /// waits for.
        /// </summary>
        Dictionary<string, string> filesMap = new Dictionary<string, string>();

        static string appAddr;
        /// <summary>
        /// Starts true so StartGame would not wait on an update path never started; UpdateResource
        /// clears it.
        /// </summary>
        bool bUpdateFinish = true;

        /// <summary>
        /// Answer of the latest prompt, written by NeedConfirm and NoWifiConfirm.
        /// </summary>
        bool isConfirmOk;
        /// <summary>
        /// Remembers that mobile-data downloading was approved once.
        /// </summary>
        bool isNoWifiConfirmOk;

        Coroutine extraRoutine;

        /// <summary>
        /// bool is server Fail
        /// </summary>
        bool versionServerFailed;

        /// <summary>
        /// 版本服务器是否已返回
        /// </summary>
        bool versionServerResponsed;
        /// <summary>
        /// Stays -1 until CheckVersion stores a reply with a positive version.
        /// </summary>
        int serverBagVersion = -1;
        int serverAssetVersion = -1;
        int versionSize;

        /// <summary>
        /// Latest local bundle load request from ExtractFile; cleared by StopLoadRoutine.
        /// </summary>
        AssetBundleCreateRequest abRequest;

        private static LuaFunction startCllback;

        private string localModuleFilesContent;
        private string remoteModuleFilesContent;

        Dictionary<string, string> localModuleFilesMap = new Dictionary<string, string>();
        Dictionary<string, string> remoteModuleFilesMap = new Dictionary<string, string>();

        string BuildTimePath = Util.dataPath + "buildtime.txt";
        /// <summary>
        /// True until CheckBuildTime finds a matching stamp, an update finishes, or SetBRebuild
        /// changes it; while true ExtractFile ignores local copies.
        /// </summary>
        bool bReBuild = true;
        #endregion

        private static int myPlatformID = -1;
    }
}
