/*
 * Fades the particle material's "_TintColor" alpha between 0 and the alpha it had at Start.
 * visible records the target state, so a call that would fade in the same direction again does
 * nothing, and tween holds the running fade, which is killed before a new one starts.
 */
using UnityEngine;
using System.Collections;
using DG.Tweening;

[System.Serializable]
public class ParticleFade : MonoBehaviour {

	public Material mat;

	Tween tween;
	float maxOpacity = 1.0f;

	public bool visible = true;

	void Start()
	{
		mat = GetComponent<ParticleSystemRenderer>().material;
		maxOpacity = mat.GetColor("_TintColor").a;
	}

	void Update()
	{

	}

	/// <summary>
	/// By default the fade waits 1 s and then takes 0.25 s; onComplete is attached only when one is
	/// given.
	/// </summary>
	public void fadeIn(float duration=0.25f, float delay=1.0f, TweenCallback onComplete=null)
	{
		if(visible) return;
		
		tween.Kill(false);
		visible = true;

		if(onComplete==null)
		{
			tween = DOTween.To( ()=>{ return mat.GetColor("_TintColor").a; }, x=> {
				Color c = mat.GetColor("_TintColor"); c.a = x; mat.SetColor("_TintColor", c); 
			}, maxOpacity, duration ).SetDelay(delay);
		}
		else
		{
			tween = DOTween.To( ()=>{ return mat.GetColor("_TintColor").a; }, x=> {
				Color c = mat.GetColor("_TintColor"); 
				c.a = x; 
				mat.SetColor("_TintColor", c);
				}, maxOpacity, duration )
				.SetDelay(delay).OnComplete(onComplete);
		}
	}

	public void fadeOut(float duration=0.25f)
	{
		if(!visible) return;

		tween.Kill(false);
		visible = false;
		tween = DOTween.To( ()=>{ return mat.GetColor("_TintColor").a; }, x=> {
			Color c = mat.GetColor("_TintColor"); c.a = x; mat.SetColor("_TintColor", c); 
		}, 0.0f, duration );
	}


	/// <summary>
	/// Has to be run with StartCoroutine. visible is false during the wait, so a second call exits
	/// at once; it is set back to true just before fadeOut, which would otherwise return early.
	/// </summary>
	public IEnumerator delayedFadeOut(float delay, float duration)
	{
		if(!visible) yield break;

		visible = false;
		yield return new WaitForSeconds(delay);
		visible = true;
		fadeOut(duration);
	}

}
