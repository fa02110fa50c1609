using UnityEditor;
using UnityEngine;

/// <summary>
/// DrawDefaultInspector draws MeshShape's fields before the four lists below; Update then reloads
/// the object, and ApplyModifiedProperties writes edits back for every selected object.
/// </summary>
[CanEditMultipleObjects]
[CustomEditor( typeof( MeshShape ) )]
public class MeshShapeEditor : Editor
{
	SerializedProperty TBackTriangles;
	SerializedProperty TFrontTriangles;
	SerializedProperty TBackEdgeTriangles;
	SerializedProperty TFrontEdgeTriangles;

	public void OnEnable()
	{
		// These strings must match MeshShape's field names; after a rename FindProperty returns
		// null and the PropertyField calls fail.
		TBackTriangles = serializedObject.FindProperty( "BackTriangles" );
		TFrontTriangles = serializedObject.FindProperty( "FrontTriangles" );
		TBackEdgeTriangles = serializedObject.FindProperty( "BackEdgeTriangles" );
		TFrontEdgeTriangles = serializedObject.FindProperty( "FrontEdgeTriangles" );
	}

	public override void OnInspectorGUI()
	{
		DrawDefaultInspector();

		serializedObject.Update();

		EditorGUILayout.PropertyField( TBackTriangles, true );
		EditorGUILayout.PropertyField( TFrontTriangles, true );
		EditorGUILayout.PropertyField( TBackEdgeTriangles, true );
		EditorGUILayout.PropertyField( TFrontEdgeTriangles, true );

		serializedObject.ApplyModifiedProperties();
	}
}
