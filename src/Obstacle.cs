/*
 * Moves a level obstacle in one of two ways, and turns it into an ordinary physics body on its
 * first real collision. In the first way it gets a single velocity push. In the second it follows
 * a scripted sine path. Setup comes either from SetMotionElements in one call or from the set*
 * methods. Both fill spdVec, bmrg, pattern, symmetricVec, rot and delay. TriggerMotion then starts
 * ApplyMotion, which reads those fields once after the delay, so setup has to finish before it
 * runs.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class Obstacle : MonoBehaviour
{
    private float delay;
    /// <summary>
    /// symmetricVec is always built from spdVec, so it is spdVec turned a quarter turn clockwise in
    /// the XY plane.
    /// </summary>
    private float bmrg; //bounce-back coefficient, "cos(t)" half period is called "bounce-back period"
    private float startingTime;
    private Vector3 spdVec;
    private Vector3 symmetricVec;  
    private Vector3 startPos;
    private Vector3 rot;
    private int pattern; //type of the continuous motion (linear, linear mixed with boomerang, linear mixed with reverse boomerang)
    private bool hasContinuousMotion;

    public bool isMovingObject;
    public int i; //whichColumn
    public int j; //whichRow
    public Rigidbody rigid;

    void Update()
    {
        // This flag stays false until ApplyMotion starts a scripted path, so a still or push-moved
        // obstacle costs nothing here.
        if (!hasContinuousMotion)
        {
            return; 
        }

        switch (pattern)
        {
            //Linear mixed with reverse boomerang:
            case 1:
                // The sideways term is symmetricVec times (1 - cos), so it grows from zero to
                // twice symmetricVec at the bounce-back period. Meanwhile the forward sine returns
                // to startPos.
                rigid.MovePosition(startPos + spdVec * Mathf.Sin((Time.time - startingTime) * 0.5f * bmrg) - symmetricVec * Mathf.Cos((Time.time - startingTime) * 0.5f * bmrg) + symmetricVec);
                break;
            //Linear mixed with boomerang:
            case 2:
                // The sideways sine runs at twice the forward frequency and is scaled by bmrg*0.2.
                // With bmrg 2 that is 0.4·symmetricVec.
                rigid.MovePosition(startPos + spdVec * Mathf.Sin((Time.time - startingTime) * 0.5f * bmrg) + symmetricVec * bmrg * 0.2f * Mathf.Sin((Time.time - startingTime) * bmrg));
                break;
            //Linear:
            default: 
                // The phase is 0.5·bmrg·t, so with bmrg 2 the object reaches startPos+spdVec at
                // t≈1.57 s and is back at startPos at t≈3.14 s.
                rigid.MovePosition(startPos + spdVec * Mathf.Sin((Time.time - startingTime) * 0.5f * bmrg));
                break;
        }
    }


    public void SetMotionElements(int entryTime, int direction, int speed, int frictionOrPattern, int boomerang, int rotation)
    {
        isMovingObject = true;
        this.gameObject.SetLayer("Outsiders");
        rigid.transform.GetChild(0).tag = "Trig";

        // The angle is in degrees and the speed is scaled by 0.083. Speed 12 at 90° gives about
        // (0, 1, 0). The Vector2 terms leave z at 0.
        spdVec = speed * Mathf.Cos(Mathf.Deg2Rad * direction) * Vector2.right * 0.083f + speed * Mathf.Sin(Mathf.Deg2Rad * direction) * Vector2.up * 0.083f;
        if (boomerang == 0)
        {
            rigid.angularDrag = frictionOrPattern / 10f;
            rigid.drag = frictionOrPattern / 10f;
        }
        else
        {
            pattern = frictionOrPattern;
            symmetricVec = new Vector2(spdVec.y, -spdVec.x);
            rigid.angularDrag = 0f; //is set to 0 since while a moving object is active, angular movements are prohibited.
            rigid.drag = 0f;
        }
        // Rigidbody.angularVelocity is in radians per second, so rotation 2 spins at 10 rad/s
        // about z.
        rot = new Vector3(0, 0, (rotation * 5));

        // The inputs are in tenths: entryTime 15 gives a 1.5 s wait, and boomerang 20 gives bmrg
        // 2.
        delay = entryTime / 10f;
        bmrg = boomerang / 10f;
    }

    IEnumerator ApplyMotion()
    {
        // Retagging the child lets ObstacleDestroyer remove this object once motion has begun.
        rigid.transform.GetChild(0).tag = "ObsDestroyer";

        yield return new WaitForSeconds(delay);
        // This waits for a physics step so that rigid.position, read next, is current before it
        // becomes startPos.
        yield return new WaitForFixedUpdate();


        startPos = rigid.position;
        this.gameObject.SetLayer("Obstacle");



        rigid.angularVelocity = rot;

        // Any nonzero bmrg, negative included, selects the scripted path driven by Update. A zero
        // bmrg gets one velocity that drag then slows.
        if (Mathf.Abs(bmrg) > Mathf.Epsilon)
        {
            startingTime = Time.time;
            hasContinuousMotion = true;
        }
        else
        {
            rigid.velocity = spdVec;
        }

    }

    public void TriggerMotion()
    {
        StartCoroutine("ApplyMotion");
    }

    void OnCollisionEnter(Collision collision)
    {
        // Only obstacles still in motion react. Floor contacts and "Creator" objects are ignored.
        if (!isMovingObject)
        {
            return;
        }
        if (collision.gameObject.CompareTag("Floor"))
        {
            return;
        }
        if (this.gameObject.CompareTag("Creator"))
        {
            return;
        }
        if (collision.gameObject == null)
        {
            return;
        }

        // If the collision comes while the coroutine is still in its delay, motion never starts.
        StopCoroutine("ApplyMotion");

        hasContinuousMotion = false;
        isMovingObject = false;

        GetComponent<Collider>().material = GameManager.instance.levelGenerator.physMats[1];
        rigid.drag = 0.8f;
        rigid.angularDrag = 0.8f;
        this.enabled = false;
    }
    
    //METHODS TO STRUCTURE OBSTACLE DIFFERENTLY
        //1. ASSIGN FROM CODE:
    public void setType(Vector3 scale, bool isFriend, Material mat)
    {
        this.GetComponent<MeshRenderer>().material = mat;
        Vector3 initialScale = this.GetComponent<Transform>().localScale;
        this.transform.localScale = new Vector3(initialScale.x * scale.x, initialScale.y * scale.y, initialScale.z * scale.z);
        // Mass grows with the square root of the volume factor. Scale (2,2,2) multiplies the mass
        // by √8, about 2.83.
        rigid.mass = rigid.mass * Mathf.Sqrt(scale.x * scale.y * scale.z);
        this.gameObject.tag = isFriend ? "Friend" : "Enemy";
    }

    public void setColor(bool isFriend, Material mat)
    {
        this.GetComponent<MeshRenderer>().material = mat;
        this.gameObject.tag = isFriend ? "Friend" : "Enemy";
    }

    public void setScale(Vector3 size)
    {
        Vector3 initialScale = this.transform.localScale;
        this.transform.localScale = new Vector3(size.x * initialScale.x, size.y * initialScale.y, size.z * initialScale.z);
        rigid.mass = rigid.mass * Mathf.Sqrt(size.x * size.y * size.z);
    }

    public void setRotation(float rotation)
    {
        this.transform.Rotate(0f, 0f, rotation);
    }

        //2. ASSIGN WITH CLASS BASED METHODS:
    public void setAsMovingObject(int offset)
    {
        isMovingObject = true;

        // Only columns 1 to 7 after the offset collide as obstacles. Other columns go on the
        // "Outsiders" layer.
        if (i - offset > 0 && i - offset < 8)
        {
            this.gameObject.SetLayer("Obstacle");
        }
        else
        {
            this.gameObject.SetLayer("Outsiders");
        }
        rigid.transform.GetChild(0).tag = "Trig";
    }

    public void setSpeedVector(int speed, int directionXY, int directionZ)
    {
        // directionZ tilts the vector toward Vector3.back. With directionZ 0 this gives the same
        // vector as SetMotionElements.
        spdVec = speed * Mathf.Cos(Mathf.Deg2Rad * directionXY) * Vector3.right * 0.083f * Mathf.Cos(Mathf.Deg2Rad * directionZ) + speed * Mathf.Sin(Mathf.Deg2Rad * directionXY) * Vector3.up * 0.083f * Mathf.Cos(Mathf.Deg2Rad * directionZ) + speed * Mathf.Sin(Mathf.Deg2Rad * directionZ) * Vector3.back * 0.083f;
    }

    public void setBoomerangOrFriction(int boomerang, int frictionOrPattern)
    {
      // This must run after setSpeedVector, because the boomerang branch derives symmetricVec from
      // spdVec. With boomerang 0, Update is disabled, and zero friction also swaps in physMats[0].
      if (boomerang == 0)
        {
            rigid.angularDrag = frictionOrPattern / 10f;
            rigid.drag = frictionOrPattern / 10f;

            if (frictionOrPattern == 0)
            {
                GetComponent<Collider>().material = GameManager.instance.levelGenerator.physMats[0];
            }

            this.enabled = false;
        }
        else
        {
            pattern = frictionOrPattern;
            symmetricVec = new Vector3(spdVec.y, -spdVec.x, spdVec.z);
            rigid.angularDrag = 0f; //is set to 0 since while a moving object is active, angular movements are prohibited.
            rigid.drag = 0f;
            GetComponent<Collider>().material = GameManager.instance.levelGenerator.physMats[0];
        }
        bmrg = boomerang / 10f;
    }

    public void setAngularVelocity(Vector3 angularVelocity)
    {
        // This divides the given angular velocity by 6. Input (0,0,12) gives (0,0,2).
        rot = angularVelocity / 6f;
    }

    public void setDelay(float entryTime)
    {
        delay = entryTime / 10f;
    }

    public void setDisplacement(Vector3 displacement)
    {
        Vector3 pos = rigid.position;
        pos.x += displacement.x;
        pos.y += displacement.y;
        // z is subtracted, so a positive z displacement moves toward -z, the same direction as
        // Vector3.back in setSpeedVector.
        pos.z -= displacement.z;
        rigid.position = pos;
    }
}
