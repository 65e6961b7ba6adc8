/*
 * Makes the Escape key press the attached Button's onClick, on key release when m_fireOnUp is set
 * and on key press otherwise.
 */
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(Button))]
public class AndroidBackButton : MonoBehaviour {

    public bool m_fireOnUp = false;

    void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {
	    if(( Input.GetKeyUp(KeyCode.Escape) && m_fireOnUp ) || (Input.GetKeyDown(KeyCode.Escape) && !m_fireOnUp))
        {
            if(GetComponent<Button>() != null)
            {
                GetComponent<Button>().onClick.Invoke();
            }
        }
	}
}
