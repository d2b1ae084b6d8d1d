/*
 * One colour band at a height; diffRatio caches one over the gap below it.
 */
using System;
using UnityEngine;

[System.Serializable]
public class CloudTransition {
	public float height;
	public Color color;
	public float diffRatio = 1;
	
	public CloudTransition(float h, Color c) {
		this.height = h;
		this.color = c;
	}
}
