/*
 * Lays out up to three shop buttons (coin, more and google, in buttons 0 to 2) along a line
 * centred on this object. Init picks which buttons to show and deactivates the rest, and Update
 * repositions the chosen ones every frame.
 */
using UnityEngine;

using System.Collections.Generic;


namespace DraviDex{
public class GGPayButtonAligner : MonoBehaviour {

	//UI Items
	public GameObject[] 		buttons;

	public float 				size_x;			//Width between each button
	public float 				size_y;			//Height between each button

	/// <summary>
	/// Null until Init runs, so Update leaves the buttons alone before then.
	/// </summary>
	List<GameObject> button_to_align;

	public void Init(bool coin, bool more, bool google){
		Debug.Log(coin + "|" + more + "|" + google);
		button_to_align = new List<GameObject>();
		button_to_align.Clear();
		
		if(coin){
			button_to_align.Add(buttons[0]);
		}else{
			buttons[0].SetActive(false);
		}
		
		if(more){
			button_to_align.Add(buttons[1]);
		}else{
			buttons[1].SetActive(false);
		}
		
		if(google){
			button_to_align.Add(buttons[2]);
		}else{
			buttons[2].SetActive(false);
		}
	}

	void Update () {
		if(button_to_align != null){
			int button_size 	= button_to_align.Count;
			float y_range		= size_y * button_size;
			float x_range		= size_x * button_size;
			// Subtracting half a step from half the span centres the row. For example, with 3
			// buttons and size_y 1, h_size_y is 1, so the buttons sit at y +1, 0 and -1 from this
			// object.
			float h_size_y 		= (y_range / 2) - size_y/2;
			float h_size_x 		= (x_range / 2) - size_x/2;
			
			for(int i=0; i<button_to_align.Count; i++){
				button_to_align[i].transform.position = transform.position + Vector3.down * size_y * i
																		   + Vector3.right * size_x * i
																		   - Vector3.down * h_size_y
																		   - Vector3.right * h_size_x;
			}
		}
	}
}
}
