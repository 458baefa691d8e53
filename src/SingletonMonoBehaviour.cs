/*
 * Abstract MonoBehaviour base that exposes a static instance of T and tracks coroutines by integer
 * slot, so a new job in a slot can stop the old one. Subclasses assign instance through the
 * protected setter. OnDestroy stops every tracked coroutine and clears the instance.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;


// MonoBehaviour を継承したシングルトン
public abstract class SingletonMonoBehaviour<T> : MonoBehaviour
    where T : MonoBehaviour
{
    private const string DirSystem = "System";
    private const string DirCanvas = "MainCamera/Canvas";

    protected static bool isSystem = false;

    static private T instance_;

    /// <summary>
    /// インスタンス実体
    /// </summary>
    static public T instance { get { return instance_; } protected set { instance_ = value; } }

    /// <summary>
    /// Slot number to the running enumerator; a null value marks a slot whose job was stopped.
    /// </summary>
    private Dictionary<int, IEnumerator> mCoroutine = new Dictionary<int, IEnumerator>();

    protected void OnDestroy() {
        allRemoveCoroutine();
        instance_ = null;
    }

    protected void allRemoveCoroutine() {
        // Keys are copied first because removeCoroutine writes into the dictionary, which would
        // break enumeration over the live key collection.
        foreach (int key in mCoroutine.Keys.ToArray()) {
            removeCoroutine(key);
        }
        mCoroutine = null;
    }

    protected void removeCoroutine(int no) {
        if (mCoroutine.ContainsKey(no) && mCoroutine[no] != null) {
            StopCoroutine(mCoroutine[no]);
            mCoroutine[no] = null;
        }
    }

    /// <summary>
    /// Restarting a slot stops its previous job first, so at most one job runs per slot.
    /// </summary>
    protected void execCoroutine(int no, IEnumerator _job) {
        removeCoroutine(no);
        mCoroutine[no] = _job;
        StartCoroutine(mCoroutine[no]);
    }

    /// <summary>
    /// Overwrites the slot without stopping the old job and returns the Coroutine so the caller can
    /// yield on it.
    /// </summary>
    protected Coroutine nextCoroutine(int no, IEnumerator _job) {
        mCoroutine[no] = _job;
        return StartCoroutine(mCoroutine[no]);
    }
}
