/*
 * Start only calls getComponents; every other method here is empty.
 */
using UnityEngine;

public class BrickInfo_PointingBrickView : MonoBehaviour
{

	void initEventHandler()
	{
	}

	void getComponents()
	{
	}

	void Start()
	{
		getComponents();
	}
	
	void Update()
	{
	}
}
