/*
 * A single persistent instance benchmarks a fresh install. When no level cycle is stored, it sets
 * quality level 2 and samples the frame rate during up to three game runs. It raises quality to 3
 * and saves the high-end flag as 1 only if the average is above 55 and the minimum is above 45.
 * Later copies are destroyed in Awake.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class QualityController : MonoBehaviour
{
    private static QualityController instance;

    private bool isCalculating = false;
    private float fpsTotal;
    private float minFps;
    private int totalUpdate;

    void Awake()
    {
        if (instance == null) //first run ever
        {
            instance = this;
            DontDestroyOnLoad(gameObject);
            Application.targetFrameRate = 60;
            HighEndDeviceCheck();
            // Update stays off here. FpsControl re-enables it only after the first run ends, so
            // sampling counts from the second run on.
            this.enabled = false;
        }
        else //every other run
        {
            Destroy(this.gameObject);
        }
    }

    void Update()
    {
        if (!isCalculating)
        {
            return;
        }

        totalUpdate++;
        // 1/deltaTime is the frame rate of this frame. A deltaTime of 0.02 adds 50.
        fpsTotal += 1 / Time.deltaTime;

        if (1 / Time.deltaTime < minFps)
        {
            minFps = 1 / Time.deltaTime;
        }

    }

    public void HighEndDeviceCheck()
    {
        // A stored level cycle above the default -1 means the check has already been settled, so
        // the object removes itself.
        if(SaveLoadManager.getLevelCycle()>-1)
        {
            Destroy(this.gameObject);
            return;
        }

        SaveLoadManager.setHighEndDevice(0);
        QualitySettings.SetQualityLevel(2);
        StartCoroutine("FpsControl");
    }

    IEnumerator FpsControl()
    {
        for (int i = 0; i < 3; i++)
        {
            yield return new WaitUntil(() => GameManager.isRunning);
            isCalculating = true;

            Debug.Log("logging fps");
            yield return new WaitUntil(() => !GameManager.isRunning);
            isCalculating = false;
            Debug.Log(fpsTotal / totalUpdate);

            if (i==0)
            {
                // minFps is reset just before the first early-exit check, so the first run can
                // never end the loop early.
                minFps = 999999;
                this.enabled = true;
            }


            if (minFps < 45)
            {
                break;
            }
        }
        Debug.Log("Minimum FPS: " + minFps + " | Average FPS: " + fpsTotal/ totalUpdate+ " | Upgrading quality: " + (fpsTotal / totalUpdate > 55 && minFps > 45));

        if (fpsTotal / totalUpdate > 55 && minFps > 45)
        {
            QualitySettings.SetQualityLevel(3);
            SaveLoadManager.setHighEndDevice(1);
        }
        this.enabled = false;
    }
}
