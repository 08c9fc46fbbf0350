/*
 * Runs the game's persistent boot object and two schedulers. BootMgr survives scene loads as a
 * singleton, keeps a prefab table keyed by name, and drives registered managers through awake,
 * start, per-frame, late-frame, level-load and legacy networking callbacks. Each frame it updates
 * managers, then steps GameCoroutineMgr's stack-based coroutines, then starts the next queued job
 * if none is running. Jobs run one at a time as Unity coroutines, highest priority queue first.
 * ready turns true only after every manager has had OnAwake and then OnStart.
 */
using UnityEngine;

using System;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// Steps coroutines outside Unity's scheduler: each started coroutine owns a stack whose top
/// enumerator advances once per UpdateCoroutines call, so a coroutine can hand control to a nested
/// one and resume when it ends. Subclasses supply the clock and decide when Update runs.
/// </summary>
public abstract class CoroutineMgr {
    /// <summary>
    /// Stack being stepped right now; it is set only around a MoveNext inside UpdateCoroutines and
    /// is null at every other time, so YieldCoroutine works only from inside a running coroutine.
    /// </summary>
    protected Stack<IEnumerator>            stackEnumerator;
    protected OlPoolDataList<Stack<IEnumerator>> listEnumeratorStack;
    protected bool                          updating;

    public    abstract void     Update();
    public    abstract float    timeSinceStartup {get;}

    public CoroutineMgr() {
        Clear();
    }
    public void Clear() {
        stackEnumerator  = null;
        listEnumeratorStack = new OlPoolDataList<Stack<IEnumerator>>();
        listEnumeratorStack.quantity = 10;      // some extra pooling
        updating  = false;
    }
    protected void UpdateCoroutines() {
        // Example: coroutine A yields after calling YieldCoroutine(B), so the stack becomes [A,
        // B]; later calls step only B, and when B.MoveNext returns false B is popped and A
        // continues from its yield on the following call. Current is never read, so what a
        // coroutine yields does not change its timing.
        for(int kk = listEnumeratorStack.Count - 1; kk >= 0; --kk) {
            stackEnumerator = listEnumeratorStack[kk];

            var kEnumerator = stackEnumerator.Peek();
            if(!kEnumerator.MoveNext()) {
                stackEnumerator.Pop();
                // The chain has finished once its bottom enumerator is popped, so the empty stack
                // goes back to the pool.
                if(stackEnumerator.Count == 0) {
                    listEnumeratorStack.Release(stackEnumerator);
                }
            }

            stackEnumerator = null;
        }
    }

    /// <summary>
    /// Only pushes onto a pooled stack, so the coroutine's body first runs on the next
    /// UpdateCoroutines call. A null enumerator is ignored and returned unchanged.
    /// </summary>
    virtual public IEnumerator StartCoroutine(IEnumerator kEnumerator) {
        if(kEnumerator != null) {
            Stack<IEnumerator> stack = listEnumeratorStack.Acquire();
            stack.Push(kEnumerator);
        }
        return kEnumerator;
    }
    /// <summary>
    /// Pushes onto the stack of the coroutine currently being stepped; the nested enumerator takes
    /// over from the caller's next yield, and the caller resumes only after it ends.
    /// </summary>
    public IEnumerator YieldCoroutine(IEnumerator kEnumerator) {
        if(kEnumerator != null) {
            stackEnumerator.Push(kEnumerator);
        }
        return kEnumerator;
    }


    /// <summary>
    /// The end time is taken at the first step, not at this call, because an iterator body runs
    /// lazily. Example: first stepped at 10.0 s with nWait 2 gives nEnd 12.0; a wait of zero or
    /// less ends on its first step.
    /// </summary>
    public IEnumerator WaitForSeconds(float nWait) {
        float nEnd = nWait + timeSinceStartup;
        while(timeSinceStartup < nEnd) {
            yield return null;
        }
    }
}

/// <summary>
/// Created lazily by inst and stepped once per frame by BootMgr.Update; its clock is
/// Time.realtimeSinceStartup, so waits ignore Time.timeScale.
/// </summary>
public class GameCoroutineMgr : CoroutineMgr {
    protected static GameCoroutineMgr instance;

    public static GameCoroutineMgr inst {
        get {
            if(instance == null) {
                instance = new GameCoroutineMgr();
            }
            return instance;
        }
    }

    public override float timeSinceStartup {
        get { return Time.realtimeSinceStartup; }
    }
    public override void Update() {
        UpdateCoroutines();
    }
}

public class BootMgr : MonoBehaviour {
    public    static BootMgr inst;
    /// <summary>
    /// Dispatched once, one frame after the last OnStart; m_ready is set just after, so handlers
    /// still see ready as false.
    /// </summary>
    public    DordaZo.EventAgent eventBootCompleted;
    protected bool          m_ready;
    /// <summary>
    /// Set by non-additive loads so the next OnLevelWasLoaded forces a collection.
    /// </summary>
    protected bool          m_gc;
    protected bool          m_gcInit;
    public    GameObject[]  prefabArray;
    protected Dictionary<string, GameObject> prefabDict;
    /// <summary>
    /// mgrList gets lifecycle and level-load calls; the other three lists get only per-frame,
    /// late-frame or network callbacks.
    /// </summary>
    protected List<IMgr>    mgrList;
    protected List<IMgr>    mgrUpdateList;
    protected List<IMgr>    mgrLateUpdateList;
    protected List<IMgr>    mgrNetworkList;

    public enum JobPriority {
        Low    = 0,
        Medium = 1,
        High   = 2,
        Total  = 3,
    }

    /// <summary>
    /// Lets UpdateJob tell whether a job is running: valid turns true when a non-null job is
    /// assigned, before its first step, and false once MoveNext returns false. Current is
    /// forwarded, so a yielded Coroutine or WaitForSeconds is honoured by Unity.
    /// </summary>
    protected class JobEnumerator : IEnumerator {
        protected IEnumerator   m_job;
        protected bool          m_valid;
        
        public IEnumerator job {
            get { return m_job; }
            set {
                m_job = value;
                m_valid = (m_job != null);
            }
        }
        public bool valid {
            get { return m_valid; }
        }

        // IEnumerator
        public object Current {
            get { return m_job.Current; }
        }
        public bool MoveNext() {
            m_valid = m_job.MoveNext();
            return m_valid;
        }
        public void Reset() {
            m_job.Reset();
        }
    }

    protected JobEnumerator             activeJob;
    protected Queue<IEnumerator>[]      arrayJobQueue;

    virtual protected void Awake() {
        // A BootMgr in a later scene only adds its prefabs to the existing one and removes itself;
        // its lists stay null, which the null checks elsewhere allow for.
        if(inst != null) {
            inst.RegisterPrefabDict(prefabArray);
            Destroy(gameObject);
            return;
        }
        inst = this;
        DontDestroyOnLoad(this);

        eventBootCompleted  = new DordaZo.EventAgent(this);

        m_ready             = false;
        m_gc                = false;
        m_gcInit            = true;
        mgrList             = new List<IMgr>();
        mgrUpdateList       = new List<IMgr>();
        mgrLateUpdateList   = new List<IMgr>();          
        mgrNetworkList      = new List<IMgr>();          

        activeJob           = new JobEnumerator();
        arrayJobQueue       = new Queue<IEnumerator>[(int)JobPriority.Total];
        for(int ii = 0; ii < (int)JobPriority.Total; ++ii) {
            arrayJobQueue[ii] = new Queue<IEnumerator>();
        }

        prefabDict          = new Dictionary<string, GameObject>();
        RegisterPrefabDict(prefabArray);

        // Unity runs the first step here. Example: with three managers, OnAwake runs on frames 1
        // to 3 after Awake, OnStart on 4 to 6, and ready turns true on frame 7; with none, on
        // frame 1.
        StartCoroutine(JobInitMgrs());
    }

    virtual protected void OnDestroy() {
        if(mgrList != null) {
            foreach(var kMgr in mgrList) {
                kMgr.OnDestroy();
            }
        }
        // Only the live singleton clears inst, so destroying a duplicate leaves the original
        // reachable.
        if(inst == this) {
            inst = null;
        }
    } 
    virtual protected void Update() {
        if(mgrUpdateList != null) {
            // The count is read once, so a manager registered during this loop is first updated
            // next frame.
            for(int ii = 0, ll = mgrUpdateList.Count; ii < ll; ++ii) {
                mgrUpdateList[ii].OnUpdate();
            }
        }

        GameCoroutineMgr.inst.Update();

        UpdateJob();
    }

    virtual protected void LateUpdate() {
        if(mgrLateUpdateList != null) {
            for(int ii = 0, ll = mgrLateUpdateList.Count; ii < ll; ++ii) {
                mgrLateUpdateList[ii].OnLateUpdate();
            }
        }
    }

    virtual protected System.Collections.IEnumerator JobInitMgrs() {
        // mgrList must not change while this runs, since List's enumerator throws
        // InvalidOperationException on the next step after an Add.
        foreach(var kMgr in mgrList) {
            yield return null;
            kMgr.OnAwake();
        }

        foreach(var kMgr in mgrList) {
            yield return null;
            kMgr.OnStart();
        }

        // Unity's StartCoroutine returns a Coroutine, so this step waits for JobBootCompleted to
        // finish.
        yield return StartCoroutine(JobBootCompleted());
    }
    
    virtual protected System.Collections.IEnumerator JobBootCompleted() {
        yield return null;
        eventBootCompleted.Dispatch();
        m_ready = true;
    }

    public bool ready { 
        get { return m_ready; } 
    }

    public void RegisterMgr(IMgr kMgr) {
        mgrList.Add(kMgr);
    }
    public void RegisterUpdate(IMgr kMgr) {
        mgrUpdateList.Add(kMgr);
    }

    public void RegisterLateUpdate(IMgr kMgr) {
        mgrLateUpdateList.Add(kMgr);
    }
    public void RegisterNetwork(IMgr kMgr) {
        mgrNetworkList.Add(kMgr);
    }
    /// <summary>
    /// A prefab carrying a PrefabGroup is not registered itself; its prefabArray is registered
    /// recursively instead. The first prefab seen for a name wins, so later BootMgrs or groups
    /// cannot replace an entry, and null entries are reported and skipped.
    /// </summary>
    protected void RegisterPrefabDict(GameObject[] kPrefabArray) {
        if(kPrefabArray != null) {
            foreach(var kPrefab in kPrefabArray) {
                DebugInternal.Audit(kPrefab != null, "Missing prefab");
                if(kPrefab != null) {
                    var kPrefabGroup = kPrefab.GetComponent<PrefabGroup>();
                    if(kPrefabGroup != null) {
                        RegisterPrefabDict(kPrefabGroup.prefabArray);
                    }
                    else {
                        string strPrefab = kPrefab.name;
                        if(!prefabDict.ContainsKey(strPrefab)) {
                            prefabDict.Add(strPrefab, kPrefab);
                        }
                    }
                }
            }
        }
    }

    public GameObject FindPrefab(string strPrefab) {
        DebugInternal.Audit(prefabDict.ContainsKey(strPrefab), "Unable to find: " + strPrefab);
        return prefabDict.ContainsKey(strPrefab) ? prefabDict[strPrefab] : null;
    }

    public GameObject InstantiatePrefab(string strPrefab) {
        var kPrefab = Instantiate(FindPrefab(strPrefab)) as GameObject;
        // Parented under this persistent object, so the instance lasts until the next non-additive
        // load, where PreLoadLevel destroys it.
        kPrefab.transform.parent = transform;
        return kPrefab;
    }


    /// <summary>
    /// Managers are told first, while the old children still exist; only a non-additive load then
    /// destroys every child.
    /// </summary>
    protected void PreLoadLevel(bool bAdditive) {
        if(mgrList != null) {
            foreach(var kMgr in mgrList) {
                kMgr.OnPreLoadLevel(bAdditive);
            }
        }

        if(!bAdditive) {
            // delete the active level
            for(int index = transform.childCount - 1; index >= 0; --index) {
                Destroy(transform.GetChild(index).gameObject);
            }
        }
    }
    protected void PostLoadLevel() {
        if(mgrList != null) {
            foreach(var kMgr in mgrList) {
                kMgr.OnPostLoadLevel();
            }
        }
    }

    /// <summary>
    /// Non-additive loads set m_gc; the additive overloads below leave it unchanged.
    /// </summary>
    public void LoadLevel(int index) {
        m_gc = true;
        PreLoadLevel(false);
        Application.LoadLevel(index);
    }
    public void LoadLevel(string name) {
        m_gc = true;
        PreLoadLevel(false);
        Application.LoadLevel(name);
    }
    public AsyncOperation LoadLevelAsync(int index) {
        m_gc = true;
        PreLoadLevel(false);
        return Application.LoadLevelAsync(index);
    }
    public AsyncOperation LoadLevelAsync(string name) {
        m_gc = true;
        PreLoadLevel(false);
        return Application.LoadLevelAsync(name);
    }
    public void LoadLevelAdditive(int index) {
        PreLoadLevel(true);
        Application.LoadLevelAdditive(index);
    }
    public void LoadLevelAdditive(string name) {
        PreLoadLevel(true);
        Application.LoadLevelAdditive(name);
    }
    public AsyncOperation LoadLevelAdditiveAsync(int index) {
        PreLoadLevel(true);
        return Application.LoadLevelAdditiveAsync(index);
    }
    public AsyncOperation LoadLevelAdditiveAsync(string name) {
        PreLoadLevel(true);
        return Application.LoadLevelAdditiveAsync(name);
    }

    protected void OnLevelWasLoaded(int level) {
        // Needed to avoid C# framework gc spikes during gameplay
        // Calling this before and after gameplay apparently flushes garbage that will trigger mid gamplay.

        if(m_gc) {
            m_gc = false;

            System.GC.Collect();
            System.GC.WaitForPendingFinalizers();

            GcPreallocate();
        }

        PostLoadLevel();
    }
    /// <summary>
    /// Runs on the first forced collection only: it allocates 1024 arrays of 1024 bytes, 1,048,576
    /// bytes in all, then drops the only reference.
    /// </summary>
    protected void GcPreallocate() {
        if(m_gcInit) {
            m_gcInit = false;

            var kArray = new object[1024];
            for(int ii = 0; ii < 1024; ++ii) {
                kArray[ii] = new byte[1024];
            }

            kArray = null;
        }
    }
    protected void OnServerInitialized(NetworkPlayer player) {
        if(mgrNetworkList != null) {
            foreach(var kMgr in mgrNetworkList) {
                kMgr.OnServerInitialized(player);
            }
        }
    }
    protected void OnPlayerConnected(NetworkPlayer player) {
        if(mgrNetworkList != null) {
            foreach(var kMgr in mgrNetworkList) {
                kMgr.OnPlayerConnected(player);
            }
        }
    }
    protected void OnPlayerDisconnected(NetworkPlayer player) {
        if(mgrNetworkList != null) {
            foreach(var kMgr in mgrNetworkList) {
                kMgr.OnPlayerDisconnected(player);
            }
        }
        // Runs after the managers have seen the player, removing its buffered RPCs and the objects
        // it network-instantiated.
        Network.RemoveRPCs(player);
        Network.DestroyPlayerObjects(player);
    }
    protected void OnConnectedToServer() {
        if(mgrNetworkList != null) {
            foreach(var kMgr in mgrNetworkList) {
                kMgr.OnConnectedToServer();
            }
        }
    }

    protected void OnDisconnectedFromServer(NetworkDisconnection info) {
        if(mgrNetworkList != null) {
            foreach(var kMgr in mgrNetworkList) {
                kMgr.OnDisconnectedFromServer(info);
            }
        }
    }

    protected void OnFailedToConnect(NetworkConnectionError error) {
        if(mgrNetworkList != null) {
            foreach(var kMgr in mgrNetworkList) {
                kMgr.OnFailedToConnect(error);
            }
        }
    }

    /// <summary>
    /// Jobs of one priority run in push order; a higher priority only wins once the running job has
    /// ended and never interrupts it.
    /// </summary>
    public void PushJob(IEnumerator kEnumerator, JobPriority kPriority) {
        arrayJobQueue[(int)kPriority].Enqueue(kEnumerator);
    }
    public void PushJob(IEnumerator kEnumerator) {
        PushJob(kEnumerator, JobPriority.Low);
    }
    /// <summary>
    /// A null job from a queue leaves activeJob invalid, so it is dropped and the next queued job
    /// starts the following frame.
    /// </summary>
    protected void PopJob() {
        activeJob.job = AcquireNextActiveJob();
        if(activeJob.job != null) {
            StartCoroutine(activeJob);
        }
    }

    protected IEnumerator AcquireNextActiveJob() {
        IEnumerator kEnumerator = null;
        // Scans from High (2) down to Low (0). Example: with Low holding [a] and Medium holding
        // [b, c], b is taken, then c, and a only after both.
        for(int ii = (int)JobPriority.High; ii >= 0; --ii) {
            var kQueue = arrayJobQueue[ii];
            if(kQueue.Count > 0) {
                kEnumerator = kQueue.Dequeue();
                break;
            }
        }
        return kEnumerator;
    }
    protected void UpdateJob() {
        if(!activeJob.valid) {
            PopJob();
        }
    }


}
