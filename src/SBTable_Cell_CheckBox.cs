/*
 * A checkbox cell that mirrors its data's IsChecked flag on an SBButton and flips that flag when
 * clicked.
 */
using UnityEngine;

public class SBTable_Cell_CheckBox : MonoBehaviour
{
	public SBButton m_CheckBox;

	
	private SBTable_CellData m_CellData;
	public SBTable_CellData CellData {
		get {
			return m_CellData;
		}
		
		set {
			m_CellData = value;
			UpdateData();
		}
	}
	
	private void UpdateData() {
		m_CheckBox.IsChecked = m_CellData.IsChecked;
	}
	
	/// <summary>
	/// Writes the toggled state back to the cell data before refreshing the button.
	/// </summary>
	private void OnClick() {
		m_CellData.IsChecked = !m_CellData.IsChecked;
		UpdateData();
	}
}
