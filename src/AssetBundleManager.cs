/*
 * Resolves Unity objects by bundle name and asset name. It reads them from local asset bundles
 * stored as TextAssets under Resources, or straight from Resources when no bundle is named. The
 * first resolve call reads a per-platform list of bundle names and their version files into
 * _assetBundles. Asynchronous work is polled from Update: each pending load adds an Action to
 * _promiseActions, which checks its request every frame, resolves a promise and removes itself
 * when the request is done. Update also steps LoadAllAssetBundles through its queue one bundle per
 * frame, and runs batched preloads that fill _assetMap.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using Object = UnityEngine.Object;

public class AssetBundleManager : MonoBehaviour, IAssetBundleManager {
    /// <summary>
    /// The largest number of asset requests started in one preload batch.
    /// </summary>
    private const int SimultaneousAssetLoadCount = 60;
    private       bool     _allAssetLoaded;
    private       Task.Deferred _loadingDeferred;

    private          bool                          _initialized;
    /// <summary>
    /// Loaded assets keyed by AssetPrefabInfo value equality. ResolveObject hands back instantiated
    /// copies of them.
    /// </summary>
    private readonly Dictionary< AssetPrefabInfo, Object > _assetMap     = new Dictionary< AssetPrefabInfo, Object >();
    /// <summary>
    /// Bundle name to version record, filled by LoadLocalBundles.
    /// </summary>
    private readonly Dictionary< string, AssetBundleVersion > _assetBundles = new Dictionary< string, AssetBundleVersion >();

    /// <summary>
    /// The pending preload list; while it is not null, Update keeps working through it in batches.
    /// </summary>
    private List< LoadAssetInfo >         _loadAssetInfos;
    /// <summary>
    /// Index of the first preload entry not yet finished.
    /// </summary>
    private int                           _lastAssetIndex;
    private bool                          _loadingAsset;
    /// <summary>
    /// The requests of the batch in flight; they are read only while _loadingAsset is true.
    /// </summary>
    private AssetBundleRequest[]          _assetBundleRequest;
    private Action< float >               _progress;
    private          AssetBundleStorage    _assetBundleStorage;

    /// <summary>
    /// Actions run each frame until they remove themselves or throw.
    /// </summary>
    private List<Action>                  _promiseActions = new List< Action >();


    /// <summary>
    /// Fetched once from the storage service; if that gives nothing, a new empty storage is used.
    /// </summary>
    public AssetBundleStorage AssetBundleStorage {
        get {
            if ( _assetBundleStorage == null ) {
                _assetBundleStorage = ServiceLocator.Resolve< IStorageService >().ResolveData< AssetBundleStorage >();
            }
            
            if ( _assetBundleStorage == null ) {
                _assetBundleStorage = new AssetBundleStorage();
            }

            return _assetBundleStorage;
        }
    }
    /// <summary>
    /// Set while LoadAllAssetBundles is running; each Update runs one step of it.
    /// </summary>
    private Action _assetBundleLoadingAction;

    public Texture ResolveObject( AssetPrefabInfo assetPrefabInfo ) {
        return ResolveObject<Texture>( assetPrefabInfo );
    }

    public Object ResolveObject( string address ) {
        return ResolveObject<Object>( address );
    }

    public Object ResolveObject( string assetBundleName, string assetNameOrAddress ) {
        return ResolveObject<Object>( assetBundleName, assetNameOrAddress );
    }

    public T ResolveObject< T >( AssetPrefabInfo assetPrefabInfo ) where T : Object {
        return ResolveObject< T >( assetPrefabInfo.BundleName, assetPrefabInfo.AssetName );
    }

    /// <summary>
    /// Does not look in _assetMap, and resolves with the loaded asset itself rather than a copy.
    /// With no bundle name it loads from Resources. A known bundle is loaded first if needed, then
    /// its asset is loaded asynchronously. An unknown bundle name rejects the promise.
    /// </summary>
    public Task.ComplitionPromise<T> ResolveObjectAsync< T >( AssetPrefabInfo assetPrefabInfo ) where T : Object {
        Task.ComplitionDeferred< T > result = new Task.ComplitionDeferred< T >();
        TryInitialize();
        if ( string.IsNullOrEmpty( assetPrefabInfo.BundleName ) ) {
            ResourceRequest resourceRequest = Resources.LoadAsync< T >( assetPrefabInfo.AssetName );

            // Set to null first so the lambda can capture its own variable and remove itself once
            // done.
            Action action = null;
            action = () => {
                if ( resourceRequest.isDone ) {
                    result.Resolve( ( T ) resourceRequest.asset );
                    _promiseActions.Remove( action );
                }
            };
            
            _promiseActions.Add( action );
            return result.Promise();
        }

        if ( _assetBundles.TryGetValue( assetPrefabInfo.BundleName, out AssetBundleVersion assetBundleVersion ) ) {
            // Gives back only a bundle that is already loaded; it never triggers a load.
            AssetBundle correspondingAssetBundle = assetBundleVersion.GetAssetBundleSafe();

            Action resolveData = () => {
                AssetBundleRequest assetBundleRequest = correspondingAssetBundle.LoadAssetAsync< T >( assetPrefabInfo.AssetName );
                Action action = null;
                action = () => {
                    if ( assetBundleRequest.isDone ) {
                        _promiseActions.Remove( action );
                        result.Resolve( ( T ) assetBundleRequest.asset );
                    }
                };
                _promiseActions.Add( action );
            };

            if ( correspondingAssetBundle != null ) {
                resolveData();
            }
            else {
                // Loads the bundle bytes asynchronously; when they arrive they become the bundle
                // and the asset load starts.
                ResourceRequest resloveTextAsset = assetBundleVersion.ResloveTextAsset();
                Action assetBundleResolveRequest = null;
                assetBundleResolveRequest = () => {
                    if ( resloveTextAsset.isDone ) {
                        // A bundle that cannot be read rejects the promise.
                        try {
                            correspondingAssetBundle = AssetBundleVersion.ResolveAssetBundleFromTextAsset( ( TextAsset ) resloveTextAsset.asset );

                            resolveData();
                        }
                        catch ( Exception e ) {
                            Debug.LogException( e );
                            result.Reject();
                        }

                        _promiseActions.Remove( assetBundleResolveRequest );
                    }
                };

                _promiseActions.Add( assetBundleResolveRequest );
            }
        }
        else {
            result.Reject();
        }

        return result.Promise();
    }

    public T ResolveObject< T >( string address ) where T : Object {
        return ResolveObject< T >( null, address );
    }

    /// <summary>
    /// With a bundle name, a cached asset is copied first. Otherwise the asset is loaded from the
    /// bundle, which reads the bundle synchronously on first use. An unknown bundle gives null.
    /// With no bundle name the asset comes from Resources, and any exception is logged and gives
    /// null.
    /// </summary>
    public T ResolveObject< T >( string assetBundleName, string assetNameOrAddress ) where T : Object {
        TryInitialize();
        if ( string.IsNullOrEmpty( assetBundleName ) != true ) {
            Object asset;
            if ( _assetMap.TryGetValue( new AssetPrefabInfo() { BundleName = assetBundleName, AssetName = assetNameOrAddress }, out asset ) ) {
                // The cast throws if the cached object is not a T.
                return ( T ) Instantiate( asset );
            }

            if ( _assetBundles.TryGetValue( assetBundleName, out AssetBundleVersion assetBundleVersion ) ) {
                return Instantiate( assetBundleVersion.AssetBundle.LoadAsset< T >( assetNameOrAddress ) );
            }
        }
        else {
            try {
                return Instantiate( Resources.Load< T >( assetNameOrAddress ) );
            }
            catch ( Exception e ) {
                Debug.LogException( e );
                return null;
            }
        }

        return null;
    }

    /// <summary>
    /// Returns a resolved promise once loading has already finished. Otherwise it walks every
    /// bundle through LoadAllAssetBundles, passing on progress, and marks loading as finished when
    /// that resolves.
    /// </summary>
    public Task.Promise LoadAllAssets( Action< float > progress ) {
        if ( _allAssetLoaded ) {
            Task.Deferred deferred = new Task.Deferred();
            deferred.Resolve();
            return deferred.Promise();
        }

        TryInitialize();
        _loadingDeferred = new Task.Deferred();
        LoadAllAssetBundles( f => {
            progress( f );
        } ).Then( () => { _allAssetLoaded = true; _loadingDeferred.Resolve(); } );

        return _loadingDeferred.Promise();
    }

    /// <summary>
    /// Takes a snapshot of the bundles into a queue. Each Update step dequeues one bundle, reads
    /// its AssetBundle property so it loads synchronously, and reports index/total. With 4 bundles
    /// progress goes 0.25, 0.5, 0.75, 1, and the promise resolves on the fifth step. With none it
    /// resolves on the first step, before any division happens.
    /// </summary>
    private Task.Promise LoadAllAssetBundles( Action< float > progress ) {
        Task.Deferred deferred = new Task.Deferred();
        Queue< AssetBundleVersion > assetBundleVersions = new Queue< AssetBundleVersion >();
        foreach ( KeyValuePair< string, AssetBundleVersion > bundle in _assetBundles ) {
            assetBundleVersions.Enqueue( bundle.Value );
        }

        float total = assetBundleVersions.Count;
        float index = 0;
        _assetBundleLoadingAction = () => {
            if ( assetBundleVersions.Count == 0 ) {
                _assetBundleLoadingAction = null;
                deferred.Resolve();
            }
            else {
                index++;
                AssetBundleVersion assetBundleVersion = assetBundleVersions.Dequeue();
                AssetBundle assetBundle = assetBundleVersion.AssetBundle;

                progress( index/total );
            }
        };

        return deferred.Promise();
    }
    
    /// <summary>
    /// Calls Initialize directly, so the local bundle list is read again even if it was already
    /// read. The bundles to download are the music bundles that are missing from storage or whose
    /// recorded UnityVersion differs. It creates the musicBundles folder and ignores any error
    /// doing so, and it returns false in every case.
    /// </summary>
    public bool InitializeMusicBundles( Action< float > progress ) {
        Initialize();

        string[] bundleNamesOfMusic = _assetBundles
            .Where( pair => InfoResolver.ThugInfo.MusicInfo.ContainsBundle( pair.Key ) )
            .Select( pair => pair.Key ).ToArray();

        List< string > bundleToDownload = new List< string >();
        foreach ( string bundleName in bundleNamesOfMusic ) {
            if ( AssetBundleStorage.AssetBundleStorageInfos.TryGetValue( bundleName, out AssetBundleStorageInfo assetBundleStorageInfo ) ) {
                if ( _assetBundles[ bundleName ].UnityVersion != assetBundleStorageInfo.UnityVersion ) {
                    bundleToDownload.Add( bundleName );
                }
            }
            else {
                bundleToDownload.Add( bundleName );
            }
        }
        string BundlesPath = Path.Combine( Application.persistentDataPath, "musicBundles" );
        try {
            Directory.CreateDirectory( BundlesPath );
        }
        catch ( Exception e ) {
        }

        return false;
    }

    /// <summary>
    /// Each frame it runs, in this order: one bundle-queue step, every polled action, then the
    /// preload batch.
    /// </summary>
    private void Update() {
        if ( _assetBundleLoadingAction != null ) {
            _assetBundleLoadingAction();
        }

        // Iterates over a copy because actions remove themselves or add new ones while running.
        // An action that throws is logged and dropped, so the remaining actions still run.
        foreach ( Action action in _promiseActions.ToList() ) {
            try {
                action();    
            }
            catch ( Exception e ) {
                Debug.LogException( e );
                _promiseActions.Remove( action );
            }
        }
        if ( _loadAssetInfos == null ) {
            return;
        }

        if ( _loadingAsset ) {
            // Waits until every request in the batch is done. Progress maps onto 0.5–1.0 and is
            // reported before the index moves on. With 120 assets and index 60 that gives
            // 60/120/2+0.5 = 0.75.
            if ( _assetBundleRequest.All( request => request.isDone ) ) {
                if ( _progress != null ) {
                    _progress( ( float ) _lastAssetIndex / _loadAssetInfos.Count / 2.0f + 0.5f );
                }

                _lastAssetIndex += _assetBundleRequest.Length;
                foreach ( AssetBundleRequest request in _assetBundleRequest ) {
                    // Add throws if two entries share both bundle and asset name.
                    _assetMap.Add( request.GetAssetInfo(), request.asset );
                }
                _loadingAsset = false;
            }
        }
        else {
            // Once every entry has been consumed, the preload state is cleared and the loading
            // promise resolves.
            if ( _lastAssetIndex >= _loadAssetInfos.Count ) {
                _loadAssetInfos   = null;
                _lastAssetIndex   = 0;
                _allAssetLoaded   = true;
                _loadingDeferred.Resolve();
            }
            else {
                // The batch size is capped. For example, with 130 entries and index 120 it is
                // min(10, 60) = 10.
                int count = Math.Min( _loadAssetInfos.Count - _lastAssetIndex, SimultaneousAssetLoadCount );
                List< AssetBundleRequest > assetBundleRequests = new List< AssetBundleRequest >();
                for ( int i = 0; i < count; i++ ) {
                    AssetBundle assetBundle = _loadAssetInfos[ _lastAssetIndex + i ].AssetBundleResolcer();
                    AssetBundleRequest request = assetBundle.LoadAssetAsync( _loadAssetInfos[ _lastAssetIndex + i ].Name );
                    request.AssignAssetInfo( new AssetPrefabInfo() {
                        AssetName = _loadAssetInfos[ _lastAssetIndex + i ].Name, BundleName = _loadAssetInfos[ _lastAssetIndex + i ].AssetBundleName
                    } );
                    assetBundleRequests.Add( request );
                }

                _assetBundleRequest = assetBundleRequests.ToArray();
                _loadingAsset       = true;
            }
        }
    }

    /// <summary>
    /// Loads each bundle synchronously if needed and starts loading all its assets. The requests
    /// are not kept and nothing is added to _assetMap.
    /// </summary>
    public void LoadAllAssets() {
        foreach ( KeyValuePair< string, AssetBundleVersion > bundle in _assetBundles ) {
            bundle.Value.AssetBundle.LoadAllAssetsAsync();
        }
    }

    /// <summary>
    /// The flag is set before Initialize, so if Initialize throws it is not tried again.
    /// </summary>
    private void TryInitialize() {
        if ( _initialized == false ) {
            _initialized = true;
            Initialize();
        }
    }

    private void Initialize() {
        LoadLocalBundles();
    }

    /// <summary>
    /// Editor and player platform names on Windows both map to "Windows". The list file gives one
    /// bundle name per line. For each bundle, the first line of "&lt;bundle&gt;_version" is read as
    /// an int. A bundle whose version file is missing or not a number is skipped silently. A
    /// missing list file throws back to the caller.
    /// </summary>
    private void LoadLocalBundles() {
        List< string > bundles = new List< string >();
        string bundlePlatform = Application.platform.ToString();
        if ( bundlePlatform == "WindowsEditor" || bundlePlatform == "WindowsPlayer" ) {
            bundlePlatform = "Windows";
        }

        string path = string.Format( "LocalBundle/{0}", bundlePlatform );
        TextAsset bundleList = Resources.Load< TextAsset >( Path.Combine( path, "LocalAssetBundles" ) );
        TextReader txtReader = new StringReader( bundleList.text );
        string line;
        while ( ( line = txtReader.ReadLine() ) != null ) {
            bundles.Add( line );
        }

        txtReader.Close();
        foreach ( string bundle in bundles ) {
            try {
                path = string.Format( "LocalBundle/{0}/{1}", bundlePlatform, bundle );
                TextAsset assetBundleTextAsset = Resources.Load< TextAsset >( path + "_version" );
                var assetBundleTextReader = new StringReader( assetBundleTextAsset.text );
                string bundleVersion = assetBundleTextReader.ReadLine();
                // UnityVersion and IsLocal keep their defaults here, so UnityVersion is null.
                _assetBundles[ bundle ] = new AssetBundleVersion() {
                    Version    = int.Parse( bundleVersion ),
                    BundlePath = bundle
                };
            }
            catch ( Exception e ) {
            }
        }
    }

    /// <summary>
    /// One asset queued for preloading; the resolver gives its bundle only when its batch starts.
    /// </summary>
    private class LoadAssetInfo {
        public Func< AssetBundle > AssetBundleResolcer { get; set; }
        public string              AssetBundleName  { get; set; }
        public string              Name             { get; set; }
    }
}
