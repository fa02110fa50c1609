/// <summary>
/// Subtypes of Axle connectivity, as stored in SubType of the .conn records. Values not listed
/// here never connect (see Axle.isConnectable).
/// </summary>
public enum AxleT
{
	TechnicPinSocket = 2,
	TechnicPin = 3,
	TechnicPinWOHole = 5,
	AxleSocket = 6,
	Axle = 7,
	AxleWithGuard = 9,
	RoundHole = 10,
	BarForRoundHole = 11,
	Clip = 12,
	Bar = 13,
	PinSocket = 14,
	BarWithPinSocket = 15,
	Pin = 17,
}
