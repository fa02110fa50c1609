// Stand-in for the cakeslice OutlineEffect (a camera effect that draws outlines round the
// renderers of registered Outline components). It keeps what callers set and read and the list
// of registered outlines; the renderer stand-in draws no outline. The Outline component itself
// is the program's own (src/cakeslice/Outline.cs); it registers as a Component here, since this
// assembly is built before it.
using System.Collections.Generic;
using UnityEngine;

namespace cakeslice
{
	[RequireComponent(typeof(Camera))]
	public class OutlineEffect : MonoBehaviour
	{
		public static OutlineEffect Instance { get; private set; }

		readonly List<Component> outlines = new List<Component>();

		public float lineThickness = 1.25f;
		public Color lineColor0 = Color.red;
		public bool cornerOutlines;
		public bool IsActivated = true;

		void Awake()
		{
			Instance = this;
		}

		void OnDestroy()
		{
			if (Instance == this)
				Instance = null;
		}

		public void AddOutline(Component outline)
		{
			if (!outlines.Contains(outline))
				outlines.Add(outline);
		}

		public void RemoveOutline(Component outline)
		{
			outlines.Remove(outline);
		}

		/// <summary>
		/// The real effect copies its public settings into its materials here; this one has none.
		/// </summary>
		public void UpdateMaterialsPublicProperties()
		{
		}
	}
}
