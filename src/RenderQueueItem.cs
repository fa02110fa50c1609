/*
 * Holds one render job, which carries either a RenderInfo or a PovExporter depending on the
 * constructor used. RendererType picks the renderer from whichever of the two is set. Each status
 * assignment notifies onChangeStatus with a flush flag.
 */
using System;
using UnityEngine;

public class RenderQueueItem
{
	#region Delegate & EventHandler
	public delegate void OnChangeStatusDelegate (bool shouldFlush);
	public OnChangeStatusDelegate onChangeStatus;
	public delegate void VoidDelegate();
	#endregion

	#region Flags
	 public bool IsLdrawCopied;
	 public bool IsRenderInputFormatCreated;
	#endregion

	#region Variables
	 RenderStatus m_queueItemStatus;

	 private RenderQueueItem() {
		this.LDrawFile = null;
		LDrawFilePath = null;
	}

	/// <summary>
	/// A non-null RenderInfo makes RendererType choose Eyesight or EyesightAnim.
	/// </summary>
	public RenderQueueItem(RenderInfo info) : this() {
		this.RenderInfo = info;
		this.PovExporter = null;
	}

	/// <summary>
	/// With RenderInfo left null, RendererType reports POVRay.
	/// </summary>
	public RenderQueueItem(PovExporter povExporter) : this() {
		this.RenderInfo = null;
		this.PovExporter = povExporter;
	}
	#endregion

	#region Properties
	public RenderInfo RenderInfo {
		get;
		set;
	}

	public PovExporter PovExporter {
		get;
		set;
	}

	public LDrawFile LDrawFile {
		get;
		set;
	}

	public string LDrawFilePath {
		get;
		set;
	}

	public Texture2D CachedTexture {
		get;
		set;
	}
	#endregion

	#region Methods
	public RenderStatus QueueItemStatus {
		get {
			return m_queueItemStatus;
		}
		// Notifies on every assignment, even of an unchanged value, and always passes true for
		// shouldFlush; SetQueueItemStatus lets the caller pass false.
		set {
			m_queueItemStatus = value;

			if (onChangeStatus != null) {
				onChangeStatus (true);
			}
		}
	}

	public void SetQueueItemStatus (RenderStatus status, bool shouldFlush) {
		m_queueItemStatus = status;

		if (onChangeStatus != null) {
			onChangeStatus (shouldFlush);
		}
	}

	/// <summary>
	/// Jobs with a RenderInfo use the photo-real renderer (its animation mode for animations);
	/// exporter-based jobs use POV-Ray.
	/// </summary>
	public RenderPref.RendererT RendererType {
		get {
			if (RenderInfo != null) {
				return RenderInfo.config.IsAnim ? RenderPref.RendererT.EyesightAnim : RenderPref.RendererT.Eyesight;
			} else {
				return RenderPref.RendererT.POVRay;
			}
		}
	}
	#endregion
}
