/*
 * On click, runs one wheel forward at power and brakes the motors once a time computed from the
 * wheel's calibration has passed.
 */
using CuriousToyCore;
using UnityEngine;

public class PresetMotion : MonoBehaviour {

	
	bool running = false;
	tk2dUIItem item;

	public CalibrateDoll dollCal;
	public float power;
	float timeToFinish;

	public BLEToyMotor wheel;

	public float distanceToTravel = 148.365f;//perimeter of wheel

	void Awake()
	{
		item = GetComponent<tk2dUIItem>();
		item.OnClick += OnClick;
	}
	
	// Update is called once per frame
	void Update () 
	{
		if(!running) return;
		
		timeToFinish-=Time.deltaTime;
		
		if(timeToFinish <= 0)
		{
			BLEToyAPI.instance.StopMotors(BLEToyMotorState.Brake);
			running = false;
		}
	}

	void OnClick()
	{
		running = true;
		
		BLEToyAPI.instance.MotorRun(wheel, BLEToyMotorState.Run, power, BLEToyMotorDirection.Forward );
		
		if(wheel==BLEToyMotor.LeftWheel)
		{
			// The time is distance divided by the calibrated speed at index power×20, truncated.
			// For example, power 0.5 gives index 10; if that entry is 50, the time is 148.365/50 ≈
			// 2.97 s. power must keep the index inside the table.
			timeToFinish = (1.0f/dollCal.leftWheelSpeed[(int)( power * 20)]) * distanceToTravel ;
		}
		else
		{
			timeToFinish = (1.0f/dollCal.rightWheelSpeed[(int)( power * 20)]) * distanceToTravel;
		}
	}
}
