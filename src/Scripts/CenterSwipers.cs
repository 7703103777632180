/*
 * On click, runs both toy wheels forward at full power and stops each one at its first reported
 * wheel tick. The handler is removed once both wheels have stopped.
 */
using LunchBox;
using UnityEngine;

/// Centers the swipers on the doll instead of doing so manually yourself.
public class CenterSwipers : MonoBehaviour {
	private tk2dUIItem item;

	private bool leftCentered;
	private bool rightCentered;


	private void Awake()
	{
		item = GetComponent<tk2dUIItem>();
		item.OnClick += OnClick;
	}

	private void OnClick()
	{
		leftCentered = false;
		rightCentered = false;

		BLEToyAPI.instance.MotorRun(BLEToyMotor.RightWheel, BLEToyMotorState.Run, 1f, BLEToyMotorDirection.Forward);
		BLEToyAPI.instance.MotorRun(BLEToyMotor.LeftWheel, BLEToyMotorState.Run, 1f, BLEToyMotorDirection.Forward);

		BLEToyAPI.instance.toyInput.OnWheelMoved += onWheelMoved;
	}

    private void onWheelMoved(BLEToyMotor motor, BLEToyMotorDirection direction, int steps) {
        switch(motor) {
            case BLEToyMotor.RightWheel:
                // Power 0 halts this wheel where the tick was reported; later ticks from it only
                // repeat the stop.
                BLEToyAPI.instance.MotorRun(BLEToyMotor.RightWheel, BLEToyMotorState.Run, 0f, BLEToyMotorDirection.Forward);
                rightCentered = true;
                break;
            case BLEToyMotor.LeftWheel:
                BLEToyAPI.instance.MotorRun(BLEToyMotor.LeftWheel, BLEToyMotorState.Run, 0f, BLEToyMotorDirection.Forward);
                leftCentered = true;
                break;
        }

        // Unsubscribes only after both wheels have ticked, so one silent wheel keeps the handler
        // attached.
        if(leftCentered && rightCentered) {
            BLEToyAPI.instance.toyInput.OnWheelMoved -= onWheelMoved;
        }
    }
}
