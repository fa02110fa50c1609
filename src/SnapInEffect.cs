/*
 * Fades a color's alpha in static shared state: SetFlagToBlink enables it, Start arms it, and each
 * Update steps a counter that GetColor reads.
 */
using UnityEngine;
internal class SnapInEffect
{
	private static bool m_isBlinkForSnapIn;
	private static bool m_isBlinkForSpanInStarted;
	private const float blinkSpeed = 0.2f;
	private static int m_TotalBlinkCount = 1;
	private static int m_CurrentBlinkCount = 1;
	private static float m_Cnt;
	public static void Start()
	{
		// Start arms the blink only if SetFlagToBlink(true) came first.
		if (m_isBlinkForSnapIn)
		{
			m_Cnt = 0f;
			m_CurrentBlinkCount = 1;
			m_isBlinkForSpanInStarted = true;
		}
	}

	public static void SetFlagToBlink(bool bValue)
	{
		m_isBlinkForSnapIn = bValue;
	}

	public static void GetColor(ref Color color)
	{
		if (m_isBlinkForSpanInStarted)
		{
			float a = m_Cnt;
			// Alpha falls from 1 as the counter grows by 0.2 per Update.
			color.a = 1f - a;
		}
	}

	public static void Update()
	{
		if (m_isBlinkForSpanInStarted)
		{
			m_Cnt += 0.2f;
			if (m_Cnt > 1f)
			{
				// With the total at 1, the first pass above 1 ends blinking.
				if (m_CurrentBlinkCount >= m_TotalBlinkCount)
				{
					m_isBlinkForSpanInStarted = false;
				}
				else
				{
					m_CurrentBlinkCount++;
				}
				m_Cnt = 0f;
			}
		}
	}
}
