/*
 * Runs the startup splash. It turns off multi-touch, shows _mainPic, sets each splash Graphic to a
 * low alpha at once and then fades it up, and hides objects that have Animators. About two seconds
 * later it hides the splash and this object and activates _main.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class lanch : MonoBehaviour
{
	public GameObject _main;
	public GameObject _mainPic;
    
    void Awake()
    {
        Input.multiTouchEnabled = false;
    }
    
	void Start()
	{        
		StartCoroutine(PlayLogoVedio(LoadMainScene));
	}

    void LoadMainScene()
	{
		_mainPic.SetActive(false);
        gameObject.SetActive(false);
        _main.SetActive(true);

	}

	IEnumerator PlayLogoVedio(System.Action callback)
	{
		yield return new WaitForSeconds(0.03F);
		_mainPic.SetActive(true);
		// Collects every component under Canvas/SplashView; Graphics first drop almost instantly
		// to 0.35 alpha.
		Component[] comps = _mainPic.transform.FindChild("Canvas/SplashView").GetComponentsInChildren<Component>();
		foreach(Component tc in comps)
		{
			if (tc is Graphic)
			{
				(tc as Graphic).CrossFadeAlpha(0.35F, 0.00000001F, true);
			}
			else if (tc is Animator)
			{
				(tc as Animator).transform.gameObject.SetActive(false);
			}
		}
		foreach(Component tc in comps)
		{
			// Then fades each Graphic toward 1.5 alpha over 1.8 seconds, ignoring time scale.
			if (tc is Graphic)
			{
				(tc as Graphic).CrossFadeAlpha(1.5F, 1.8F, true);
			}
			else if (tc is Animator)
			{
				(tc as Animator).transform.gameObject.SetActive(false);
			}
		}

		// With the first 0.03-second wait, the main object appears about 2.03 seconds after Start.
		yield return new WaitForSeconds(2);
		if(callback != null)
		{
			callback();
		}
	}
}
