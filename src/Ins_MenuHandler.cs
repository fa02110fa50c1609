using UnityEngine;

public class Ins_MenuHandler : MonoBehaviour
{
	public static Ins_MenuHandler Current;
}
