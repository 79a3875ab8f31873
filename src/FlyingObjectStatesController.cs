/*
 * Each frame, picks one of four behaviours from the distance to the player and the attack's aim
 * and sight checks, trying search, then attack, then chase, then flight. It tells
 * FlyingMovementController to start a state only when the state actually changes. Nothing runs
 * until SetStartState(true), which enters flight. ChangeState first undoes the old state, by
 * returning the searching waypoints or stopping bursts, and then starts the new one. Attacks
 * alternate between a normal burst, fired here on a timer, and an eight burst, fired when the
 * movement sets canShoot; both are coroutines that shoot through FlyingObjectAttack.
 */
using System.Collections;
using UnityEngine;

public class FlyingObjectStatesController : MonoBehaviour
{
    private enum State
    {
        none,
        flight,
        chase,
        attack,
        search
    }

    [Tooltip("Set by the movement controller when the eight movement reaches its shooting window")]
    public bool canShoot;

    private FlyingMovementController flyingMovementController;
    private FlyingObjectAttack flyingObjectAttack;
    private Transform playerTransform;
    private bool startStates;
    private State state;
    /// <summary>
    /// Starts at 1 so that the first attack, which flips it, is the normal one (0); the next is the
    /// eight (1), and so on.
    /// </summary>
    private int attackType = 1;
    private float fireTimer;

    void Start()
    {
        flyingMovementController = GetComponent<FlyingMovementController>();
        flyingObjectAttack = GetComponent<FlyingObjectAttack>();
        playerTransform = flyingMovementController.GetPlayer();
    }

    public void SetStartState(bool value)
    {
        startStates = value;
        if (startStates)
        {
            ChangeState(State.flight);
        }
    }

    void Update()
    {
        if (!startStates)
        {
            return;
        }

        float distance = Vector3.Distance(transform.position, playerTransform.position);
        //THE EIGHT PASSES OVER THE PLAYER, SO IT DOES NOT SEARCH HIM
        if (distance <= flyingObjectAttack.GetRangeToSearch() && !(state == State.attack && attackType == 1))
        {
            ChangeState(State.search);
        }
        else if (distance <= flyingObjectAttack.GetAttackRange() && flyingObjectAttack.AimToPlayer(playerTransform.position))
        {
            ChangeState(State.attack);
        }
        else if (distance <= flyingObjectAttack.GetListenerRange() && flyingObjectAttack.IsInSight(playerTransform.position))
        {
            ChangeState(State.chase);
        }
        else
        {
            ChangeState(State.flight);
        }

        // fireTimer is 0 on entering attack, so the first normal burst starts on that frame and
        // then every GetFireRate seconds. With the scene's 2 s and 3 bullets 0.2 s apart, shots
        // come at 0, 0.2 and 0.4 s of each 2 s.
        if (state == State.attack && attackType == 0)
        {
            fireTimer -= Time.deltaTime;
            if (fireTimer <= 0)
            {
                fireTimer = flyingObjectAttack.GetFireRate();
                StartCoroutine("NormalAttack");
            }
        }

        // canShoot is consumed here in any state. ChangeState also clears it whenever attack ends.
        if (canShoot)
        {
            canShoot = false;
            StartCoroutine("EightAttack");
        }
    }

    private void ChangeState(State newState)
    {
        if (newState == state)
        {
            return;
        }
        Debug.Log("State: " + state + " -> " + newState);

        if (state == State.search)
        {
            flyingMovementController.SetSearchingWaypointsToOriginalParent();
        }
        // Leaving attack stops both bursts and re-arms the movement, because an eight burst that
        // is stopped early never reaches its own SetCanShoot(true).
        if (state == State.attack)
        {
            StopCoroutine("NormalAttack");
            StopCoroutine("EightAttack");
            canShoot = false;
            flyingMovementController.SetCanShoot(true);
        }

        state = newState;
        switch (state)
        {
            case State.flight:
                flyingMovementController.StartFlightState();
                break;
            case State.chase:
                flyingMovementController.StartChaseState();
                break;
            case State.attack:
                attackType = 1 - attackType;
                fireTimer = 0;
                flyingMovementController.StartAttackState(attackType);
                break;
            case State.search:
                flyingMovementController.SetParentToSearchingWaypoints();
                flyingMovementController.StartSearchState();
                break;
        }
    }

    IEnumerator NormalAttack()
    {
        for (int i = 0; i < flyingObjectAttack.GetNumberOfBulletsPerFire(); i++)
        {
            flyingObjectAttack.Shoot(playerTransform.position);
            yield return new WaitForSeconds(flyingObjectAttack.GetBulletRate());
        }
    }

    IEnumerator EightAttack()
    {
        for (int i = 0; i < flyingObjectAttack.GetNumberOfBulletsPerFireEight(); i++)
        {
            flyingObjectAttack.ShootForEight();
            yield return new WaitForSeconds(flyingObjectAttack.GetBulletRateForEight());
        }
        // After the last bullet, waits GetFireRateForEight before letting the movement set
        // canShoot again.
        yield return new WaitForSeconds(flyingObjectAttack.GetFireRateForEight());
        flyingMovementController.SetCanShoot(true);
    }
}
