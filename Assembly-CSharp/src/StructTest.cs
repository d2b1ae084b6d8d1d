/*
 * Each frame builds a struct holding a million-element int array and boxes it into a list. Only
 * the newest 100 are kept.
 */
using UnityEngine;

public class StructTest : MonoBehaviour {
	System.Collections.ArrayList list = new System.Collections.ArrayList();
	
	public struct ArrayTest
	{
		int field1;
		int[] fields;
		
		public ArrayTest(int length)
		{
			field1 = length;
			fields = new int[length];
			for(int i = 0; i < length; i++)
			{
				fields[i] = 0;
			}
		}
	}
	
	void Update()
	{
		ArrayTest temp = new ArrayTest(1000000);
		
		list.Add(temp);
		
		// After each add the count is at most 101, so removing one keeps it at 100.
		if(list.Count > 100)
		{
			list.RemoveAt(0);
		}
	}
}
