using UnityEngine;

/// <summary>
/// Contains no behavior.
/// </summary>
public class TableContents_Dimension : MonoBehaviour
{
	// Use this for initialization
	private void Start()
	{
	}
	
	// Update is called once per frame
	private void Update()
	{
	}
}
