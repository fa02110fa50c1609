/*
 * Enumerates cubes whose faces are each plain, stud or hole, with the +z face fixed to hole, and
 * keeps one cube per rotation class in each group. Equals tries all 24 cube rotations, moving face
 * points between index and axis form and comparing faces with a pluggable rule. The two Create
 * methods walk the same 243 face combinations and bucket them either by plain-face count or by
 * matching RefCubes entry. PrintAll logs and writes both groupings to a text file.
 */
using System ;
using System.Collections.Generic ;
using UnityEngine ;
using System.IO ;

public class CubePart
{
	public const int SPlain = 0 ;
	public const int SStud = 1 ;
	public const int SHole = 2 ;
	
	public int [] m_sides ;
	private int m_numPlain = -1 ;
	
	/// <summary>
	/// Each of these sends a different face direction to +y; following one with a turn about y from
	/// AdditionalRs gives 24 distinct products, which are all the rotations of a cube.
	/// </summary>
	private static Quaternion [] BaseRs = new Quaternion [] {
		Quaternion.AngleAxis (0.0f, Vector3.right),
		Quaternion.AngleAxis (180.0f, Vector3.right),
		Quaternion.AngleAxis (90.0f, Vector3.right),
		Quaternion.AngleAxis (-90.0f, Vector3.right),
		Quaternion.AngleAxis (90.0f, Vector3.forward),
		Quaternion.AngleAxis (-90.0f, Vector3.forward),
	} ;
	private static Quaternion [] AdditionalRs = new Quaternion [] {
		Quaternion.AngleAxis (0.0f, Vector3.up),
		Quaternion.AngleAxis (90.0f, Vector3.up),
		Quaternion.AngleAxis (180.0f, Vector3.up),
		Quaternion.AngleAxis (270.0f, Vector3.up),
	} ;	

	/// <summary>
	/// Reference layouts, one result group each in CreateUniqueCubePartListByRefCubes, ordered from
	/// five plain faces down to none; since they are matched with StudHoleEqual, SHole here stands
	/// for any non-plain face.
	/// </summary>
	public static CubePart [] RefCubes = new CubePart [] {
		new CubePart (new int [] { SPlain, SPlain, SPlain,		SPlain, SPlain }),

		new CubePart (new int [] { SPlain, SPlain, SPlain,		SPlain, SHole }),
		new CubePart (new int [] { SPlain, SPlain, SPlain,		SHole, SPlain }),
		
		new CubePart (new int [] { SPlain, SPlain, SPlain,		SHole, SHole }),
		new CubePart (new int [] { SPlain, SHole, SPlain,		SHole, SPlain }),
		
		new CubePart (new int [] { SPlain, SPlain, SHole,		SHole, SHole }),
		new CubePart (new int [] { SPlain, SHole, SHole,		SHole, SPlain }),
		new CubePart (new int [] { SPlain, SHole, SHole,		SHole, SHole }),

		new CubePart (new int [] { SHole, SHole, SHole,		SHole, SHole }),
	} ;
	

	private delegate bool SideEqualDelegate (int refCubeSide, int testCubeSide) ;
	
	/// <summary>
	/// Copies only ss[0..4] into a new array, so callers can keep reusing and changing the same ss
	/// array between constructions.
	/// </summary>
	CubePart (int [] ss)
	{
		m_sides = new int [6] ;
		
		// copy for first 5
		for (int i = 0 ; i < 5 ; i++) {
			m_sides [i] = ss [i] ;
		}
		
		// always SHole for [5]
		m_sides [5] = SHole ;
	}
	
	/// <summary>
	/// Ranges 0..5 because face 5 is always a hole; counted on first read and cached, so later
	/// writes to m_sides do not change it.
	/// </summary>
	public int NumPlain
	{
		get {
			if (m_numPlain < 0) {
				m_numPlain = 0 ;
				foreach (int s in m_sides) {
					if (s == SPlain) {
						m_numPlain++ ;
					}
				}
			}
			return m_numPlain ;
		}
	}
	
	/// <summary>
	/// Face index to outward unit point: the axis is index / 2 and an even index is the negative
	/// side, so 3 gives (0, 1, 0) and 4 gives (0, 0, -1).
	/// </summary>
	private Vector3 Index2Point (int index)
	{
		Vector3 point = Vector3.zero ;
		int i = index / 2 ;
		int minO2 = index % 2 ;
		if (minO2 == 0) {
			point [i] = -1.0f ;
		} else {
			point [i] = 1.0f ;
		}
		return point ;
	}
	
	/// <summary>
	/// Takes the first axis whose component exceeds 0.5 in magnitude, which absorbs the float error
	/// left by rotating, then uses its sign; (0, -1, 0) gives 1 * 2 + 0 = 2.
	/// </summary>
	private int Point2Index (Vector3 point)
	{
		
		for (int i = 0 ; i < 3 ; i++) {
			if (Mathf.Abs (point [i]) > 0.5) {
				int minO2 = 0 ;
				if (point [i] > 0.0f) { 
					minO2 = 1 ;
				}
				return i * 2 + minO2 ;
			}
		}
		return 6 ;
	}
	
	/// <summary>
	/// True when, for some rotation r, every refCube face i agrees under compare with the testCube
	/// face where r moves face i; a mismatch abandons that rotation.
	/// </summary>
	private static bool Equals (CubePart refCube, CubePart testCube, SideEqualDelegate compare)
	{
		foreach (Quaternion baseR in BaseRs) {
			foreach (Quaternion additionalR in AdditionalRs) {
				Quaternion r = additionalR * baseR ;
				
				bool sameCube = true ;
				
				for (int i = 0 ; i < 6 ; i++) {
					Vector3 point = refCube.Index2Point (i) ;
					point = r * point ;
					int index = testCube.Point2Index (point) ;
					
					if (!compare (refCube.m_sides [i], testCube.m_sides [index])) {
						sameCube = false ;
						break ;
					}
				}
				
				if (sameCube) {
					return true ;
				}
			}
		}
		
		return false ;
	}
	
	
	public static List <CubePart> [] CreateUniqueCubePartListByPlainCount ()
	{
		List <CubePart> [] partsLists = new List <CubePart> [6] ;
		for (int i = 0 ; i < 6 ; i++) {
			partsLists [i] = new List <CubePart> () ;
		}
		
		// Each loop steps 0..2 through SPlain, SStud and SHole, giving 3^5 = 243 combinations.
		int [] ss = new int [5] ;
		
		for (ss [0] = SPlain ; ss [0] < 3 ; ss [0]++) {
			for (ss [1] = SPlain ; ss [1] < 3 ; ss [1]++) {
				for (ss [2] = SPlain ; ss [2] < 3 ; ss [2]++) {
					for (ss [3] = SPlain ; ss [3] < 3 ; ss [3]++) {
						for (ss [4] = SPlain ; ss [4] < 3 ; ss [4]++) {
							// count the number of SPlain
							int nPlain = 0 ;
							for (int i = 0 ; i < 5 ; i++) {
								if (ss [i] == SPlain) {
									nPlain++ ;
								}
							}
							
							List <CubePart> partsList = partsLists [nPlain] ;
							CubePart cube = new CubePart (ss) ;
							
							// check existing parts, skip if same part found
							bool sameCube = false ; 
							foreach (CubePart existing in partsList) {
								// Exact face match under some rotation; the first cube seen of
								// each rotation class is the one kept.
								if (Equals (existing, cube, UniqueEqual)) {
									sameCube = true ; break ;
								}
							}
							
							if (!sameCube) {
								partsList.Add (cube) ;
							}
						}
					}
				}
			}
		}
		
		return partsLists ;
	}
	
	public static List <CubePart> [] CreateUniqueCubePartListByRefCubes ()
	{
		List <CubePart> [] partsLists = new List <CubePart> [RefCubes.Length] ;
		for (int i = 0 ; i < RefCubes.Length ; i++) {
			partsLists [i] = new List <CubePart> () ;
		}
		
		int [] ss = new int [5] ;
		
		for (ss [0] = SPlain ; ss [0] < 3 ; ss [0]++) {
			for (ss [1] = SPlain ; ss [1] < 3 ; ss [1]++) {
				for (ss [2] = SPlain ; ss [2] < 3 ; ss [2]++) {
					for (ss [3] = SPlain ; ss [3] < 3 ; ss [3]++) {
						for (ss [4] = SPlain ; ss [4] < 3 ; ss [4]++) {
							CubePart cube = new CubePart (ss) ;
							
							for (int i = 0 ; i < RefCubes.Length ; i++) {
								CubePart refCube = RefCubes [i] ;
								// A different plain count can never match, so this skips the
								// 24-rotation test.
								if (refCube.NumPlain != cube.NumPlain) {
									continue ;
								}
								
								// skip if stud <-> hole inconsistance
								if (!Equals (refCube, cube, StudHoleEqual)) {
									continue ;
								}								
								
								// Plain faces line up with the reference's under some rotation;
								// the loop does not stop here, so the cube is offered to every
								// reference it matches.
								List <CubePart> partsList = partsLists [i] ;
								
								// check existing parts, skip if same part found
								bool sameCube = false ; 
								foreach (CubePart existing in partsList) {
									if (Equals (existing, cube, UniqueEqual)) {
										sameCube = true ; break ;
									}
								}						
								
								if (!sameCube) {
									partsList.Add (cube) ;
								}
							}
						}
					}
				}
			}
		}
		
		return partsLists ;
	}
	
	public override string ToString ()
	{
		string s = m_sides [0].ToString () ; 
		for (int i = 1 ; i < 6 ; i++) {
			s += ", " ;
			s += m_sides [i].ToString () ; 
		}
		return s ;
	}
	
	private static bool UniqueEqual (int refCubeSide, int testCubeSide) 
	{
		return refCubeSide == testCubeSide ;
	}
	
	/// <summary>
	/// Plain must meet plain, while a stud and a hole count as the same.
	/// </summary>
	private static bool StudHoleEqual (int refCubeSide, int testCubeSide) 
	{
		if (refCubeSide == SPlain) {
			return testCubeSide == SPlain ;
		} else {
			return testCubeSide != SPlain ;
		}
	}
	
	/// <summary>
	/// A plain reference face matches anything; a stud or hole must match exactly.
	/// </summary>
	private static bool RefPlainIgnoreEqual (int refCubeSide, int testCubeSide) 
	{
		if (refCubeSide == SPlain) {
			return true ;
		} else {
			return refCubeSide == testCubeSide ;
		}
	}
	
	public static void PrintAll ()
	{
		List <string> l = new List <string> () ;
		
		List <CubePart> [] uniquePartsLists = CreateUniqueCubePartListByPlainCount () ;
		
		int total = 0 ;
		for (int n = 0 ; n < 6 ; n++) {			
			Debug.Log ("!!!! " + n + " count " + uniquePartsLists [n].Count) ;
			total += uniquePartsLists [n].Count ;
		}		
		Debug.Log ("Total: " + total) ;
		
		l.Add ("0:empty, 1:stud, 2:hole\r") ;
		
		uniquePartsLists = CreateUniqueCubePartListByRefCubes () ;
		
		for (int n = 0 ; n < RefCubes.Length ; n++) {
			l.Add ("!!!!  " + RefCubes [n].ToString () + "  count: " + uniquePartsLists [n].Count + "\r" ) ;
			foreach (CubePart part in uniquePartsLists [n]) {
				l.Add (part.ToString () + "\r") ;
			}
		}
		
		l.Add (" \r") ;
		l.Add (" \r") ;
		l.Add ("Max Cubes\r") ;
		
		// The group for the final all-hole layout, so none of these cubes has a plain face.
		List <CubePart> maxCubes = uniquePartsLists [uniquePartsLists.Length - 1] ;
		
		// Skips that last group; each part is listed with every max cube equal to it once its
		// plain faces are ignored.
		for (int n = 0 ; n < RefCubes.Length - 1 ; n++) {
				
			foreach (CubePart refCube in uniquePartsLists [n]) {
				l.Add ("Target " + RefCubes [n].ToString () + " => " +  refCube.ToString () + "\r") ;
				
				foreach (CubePart part in maxCubes) {
					if (Equals (refCube, part, RefPlainIgnoreEqual)) {
						l.Add ( part.ToString () + "\r") ;
					}
				}
			}
		}

		File.WriteAllLines ("/Users/sampleuser/Downloads/Cube.txt", l.ToArray ()) ;
	}
}
