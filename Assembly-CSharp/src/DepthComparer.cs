using System.Collections;
using UnityEngine;

public class DepthComparer : IComparer {
	
	public DepthComparer(){}
	
	public int Compare(object o1, object o2) {
		Cloudlet c1 = o1 as Cloudlet;
		Cloudlet c2 = o2 as Cloudlet;
		// Equal depths, and the same object, compare as 0.
		return (c1.depth < c2.depth) ? -1 : (c1.depth > c2.depth) ? 1 : 0;
	}
	
}
