// Stands in for NGUI's EventDelegate: a list of callbacks that a control fires when its state changes.
// Plain stand-in, only the members the program calls.
using System.Collections.Generic;
using UnityEngine;

public class EventDelegate
{
	public delegate void Callback ();

	/// <summary>A one-shot delegate is removed from its list after it has run once.</summary>
	public bool oneShot = false;

	Callback mCallback;

	public EventDelegate () { }
	public EventDelegate (Callback call) { Set(call); }

	public MonoBehaviour target { get { return (mCallback != null) ? mCallback.Target as MonoBehaviour : null; } }
	public string methodName { get { return (mCallback != null) ? mCallback.Method.Name : null; } }

	/// <summary>Valid while it holds a callback whose object, if it is a Unity object, is still alive.</summary>
	public bool isValid
	{
		get
		{
			if (mCallback == null) return false;
			Object obj = mCallback.Target as Object;
			return ReferenceEquals(obj, null) ? true : obj != null;
		}
	}

	public void Set (Callback call) { mCallback = call; }

	public bool Execute ()
	{
		if (!isValid) return false;
		mCallback();
		return true;
	}

	public void Clear () { mCallback = null; }

	public override bool Equals (object obj)
	{
		if (obj == null) return !isValid;
		if (obj is Callback) return Equals(mCallback, obj);
		EventDelegate del = obj as EventDelegate;
		if (del != null) return Equals(mCallback, del.mCallback);
		return false;
	}

	public override int GetHashCode () { return (mCallback != null) ? mCallback.GetHashCode() : 0; }

	public override string ToString () { return (mCallback != null) ? mCallback.Method.DeclaringType + "/" + mCallback.Method.Name : "[delegate]"; }

	/// <summary>Runs every delegate of the list in order; one-shot delegates leave the list.</summary>
	static public void Execute (List<EventDelegate> list)
	{
		if (list == null) return;

		for (int i = 0; i < list.Count; )
		{
			EventDelegate del = list[i];

			if (del != null)
			{
				try
				{
					del.Execute();
				}
				catch (System.Exception ex)
				{
					Debug.LogException(ex.InnerException ?? ex);
				}

				// The callback may have changed the list.
				if (i >= list.Count) break;
				if (list[i] != del) continue;

				if (del.oneShot)
				{
					list.RemoveAt(i);
					continue;
				}
			}
			++i;
		}
	}

	static public bool IsValid (List<EventDelegate> list)
	{
		if (list != null)
			for (int i = 0; i < list.Count; ++i)
				if (list[i] != null && list[i].isValid) return true;
		return false;
	}

	/// <summary>Clears the list and puts the callback in it alone.</summary>
	static public EventDelegate Set (List<EventDelegate> list, Callback callback)
	{
		if (list == null) return null;
		EventDelegate del = new EventDelegate(callback);
		list.Clear();
		list.Add(del);
		return del;
	}

	static public void Set (List<EventDelegate> list, EventDelegate del)
	{
		if (list == null) return;
		list.Clear();
		list.Add(del);
	}

	static public EventDelegate Add (List<EventDelegate> list, Callback callback) { return Add(list, callback, false); }

	/// <summary>Adds the callback unless the list holds it already.</summary>
	static public EventDelegate Add (List<EventDelegate> list, Callback callback, bool oneShot)
	{
		if (list == null) return null;

		for (int i = 0, imax = list.Count; i < imax; ++i)
		{
			EventDelegate del = list[i];
			if (del != null && del.Equals(callback)) return del;
		}

		EventDelegate ed = new EventDelegate(callback);
		ed.oneShot = oneShot;
		list.Add(ed);
		return ed;
	}

	static public void Add (List<EventDelegate> list, EventDelegate ev) { Add(list, ev, ev.oneShot); }

	static public void Add (List<EventDelegate> list, EventDelegate ev, bool oneShot)
	{
		if (list == null) return;

		for (int i = 0, imax = list.Count; i < imax; ++i)
		{
			EventDelegate del = list[i];
			if (del != null && del.Equals(ev)) return;
		}

		ev.oneShot = oneShot;
		list.Add(ev);
	}

	static public bool Remove (List<EventDelegate> list, Callback callback)
	{
		if (list == null) return false;

		for (int i = 0, imax = list.Count; i < imax; ++i)
		{
			EventDelegate del = list[i];

			if (del != null && del.Equals(callback))
			{
				list.RemoveAt(i);
				return true;
			}
		}
		return false;
	}

	static public bool Remove (List<EventDelegate> list, EventDelegate ev)
	{
		if (list == null) return false;

		for (int i = 0, imax = list.Count; i < imax; ++i)
		{
			EventDelegate del = list[i];

			if (del != null && del.Equals(ev))
			{
				list.RemoveAt(i);
				return true;
			}
		}
		return false;
	}
}
