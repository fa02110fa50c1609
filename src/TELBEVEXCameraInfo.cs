/*
 * Captures a camera's transform and projection settings and round-trips them through JSON.
 * Position and rotation are stored as vector strings built by Vector3Utility.
 */
using LitJson;
using UnityEngine;

public class TELBEVEXCameraInfo
{
	public Vector3 position;

	public Quaternion rotation;

	public float fieldOfView;

	public bool orthographic;

	public float orthographicSize;

	public float nearClipPlane;

	public float farClipPlane;

	public TELBEVEXCameraInfo(Camera camera)
	{
		position = camera.transform.position;
		rotation = camera.transform.rotation;
		fieldOfView = camera.fieldOfView;
		orthographic = camera.orthographic;
		orthographicSize = camera.orthographicSize;
		nearClipPlane = camera.nearClipPlane;
		farClipPlane = camera.farClipPlane;
	}

	/// <summary>
	/// Expects every key that ToJsonData writes. The rotation arrives as Euler angles and is
	/// rebuilt with Quaternion.Euler, which gives the same orientation though not necessarily the
	/// same quaternion components.
	/// </summary>
	public TELBEVEXCameraInfo(string contents)
	{
		JsonData jsonData = JsonMapper.ToObject(contents);
		position = Vector3Utility.parstString(jsonData["position"].ToString());
		rotation = Quaternion.Euler(Vector3Utility.parstString(jsonData["rotation"].ToString()));
		fieldOfView = float.Parse(jsonData["fieldOfView"].ToString());
		orthographic = bool.Parse(jsonData["orthographic"].ToString());
		orthographicSize = float.Parse(jsonData["orthographicSize"].ToString());
		nearClipPlane = float.Parse(jsonData["nearClipPlane"].ToString());
		farClipPlane = float.Parse(jsonData["farClipPlane"].ToString());
	}

	/// <summary>
	/// Numbers and the bool go in as JSON values, and the string constructor reads them back by
	/// parsing their text form.
	/// </summary>
	public JsonData ToJsonData()
	{
		JsonData jsonData = new JsonData();
		jsonData["position"] = Vector3Utility.getString(position);
		jsonData["rotation"] = Vector3Utility.getString(rotation.eulerAngles);
		jsonData["fieldOfView"] = fieldOfView;
		jsonData["orthographic"] = orthographic;
		jsonData["orthographicSize"] = orthographicSize;
		jsonData["nearClipPlane"] = nearClipPlane;
		jsonData["farClipPlane"] = farClipPlane;
		return jsonData;
	}

	public override string ToString()
	{
		JsonData jsonData = ToJsonData();
		return jsonData.ToJson();
	}
}
