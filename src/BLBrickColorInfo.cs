/*
 * Pairs a color id with that color's price record; no logic.
 */
using UnityEngine;

public class BLBrickColorInfo  {
	public int colorId {get; set;}
	public BLBrickPriceInfo priceInfo {get; set;}
}
