using System.IO;
using UnityEngine;
using Xunit;

// The prefab table's tags and layers, as the program's own filters and hit tests read them.
public class TagAndLayerTests
{
	public class ClickProbe : MonoBehaviour
	{
		public int clicks;
		void OnClick() { clicks++; }
	}

	// A message window lets clicks reach only its own objects while it is open, and its Okay closes it.
	[Fact]
	public void AMessageTakesItsOwnClicksOnlyAndOkayClosesIt()
	{
		if (UIRoot.list.Count == 0)
			new GameObject("UI Root", typeof(UIRoot), typeof(UIPanel));
		UICamera.filterEventNotifyByTag.Clear();
		ClickProbe elsewhere = new GameObject("Elsewhere").AddComponent<ClickProbe>();

		BelleMex.Instance.openModelByPath(Path.Combine(Path.GetTempPath(), "no such model.io"));
		OkayWindow window = Object.FindObjectOfType<OkayWindow>();
		Assert.NotNull(window);
		PlayerLoopHost.RunFrame(0.02f);
		Assert.Contains("PopUpMessage", UICamera.filterEventNotifyByTag);

		UICamera.Click(elsewhere.gameObject);
		Assert.Equal(0, elsewhere.clicks);

		UICamera.Click(window.transform.Find("Panel/Okay").gameObject);
		PlayerLoopHost.RunFrame(0.02f);
		Assert.True(window == null);
		Assert.Empty(UICamera.filterEventNotifyByTag);
		UICamera.Click(elsewhere.gameObject);
		Assert.Equal(1, elsewhere.clicks);
		Object.DestroyImmediate(elsewhere.gameObject);
	}

	// The gizmos' hit tests cast on the ActionPalette layer only: the action palette's slider and the
	// rotation tool's arrow are found there, from a camera as far away as the view's farthest zoom.
	[Fact]
	public void TheGizmoArrowsAreHitOnTheActionPaletteLayer()
	{
		GameObject control = (GameObject)Object.Instantiate(Resources.Load("ActionPalette/Action Palette Control"));
		GameObject arrow = (GameObject)Object.Instantiate(Resources.Load("RotationTool/RotationArrow"));
		Transform slider = control.transform.Find("Slider_X");
		slider.position = new Vector3(-90f, 10f, 0f);
		slider.localScale = Vector3.one * 9.5f;
		arrow.transform.position = new Vector3(25f, 10f, 0f);
		arrow.transform.localScale = Vector3.one * 9.5f;
		Camera camera = new GameObject("Camera").AddComponent<Camera>();
		camera.farClipPlane = 100000f;
		camera.transform.position = new Vector3(0f, -32200f, 38240f);
		camera.transform.LookAt(new Vector3(0f, 10f, 0f));
		int mask = 1 << LayerMask.NameToLayer("ActionPalette");
		try
		{
			RaycastHit hit;
			Assert.True(Physics.Raycast(camera.ScreenPointToRay(camera.WorldToScreenPoint(slider.position)), out hit, float.PositiveInfinity, mask));
			Assert.Equal(slider, hit.collider.transform);
			Assert.True(Physics.Raycast(camera.ScreenPointToRay(camera.WorldToScreenPoint(arrow.transform.position)), out hit, float.PositiveInfinity, mask));
			Assert.Equal(arrow.transform, hit.collider.transform);
			Assert.False(Physics.Raycast(camera.ScreenPointToRay(camera.WorldToScreenPoint(slider.position)), float.PositiveInfinity, 1 << LayerMask.NameToLayer("Default")));
		}
		finally
		{
			Object.DestroyImmediate(control);
			Object.DestroyImmediate(arrow);
			Object.DestroyImmediate(camera.gameObject);
		}
	}
}
