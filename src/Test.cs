/*
 * Logs whether TestFolder/DBT.dat under TFile.GetCurrentPath passes the time-log type's IsValid
 * check.
 */
using StandartHelperLibrary.FileHelper;
using UnityEngine;

public class Test : MonoBehaviour
{
    void Start()
    {

    }

    void Update()
    {

    }

    public void CheckDBTDat()
    {
        SecurityEVDEVAN.License.TTimeLog DBTlog = new SecurityEVDEVAN.License.TTimeLog();
        Debug.Log(DBTlog.IsValid(System.IO.Path.Combine(TFile.GetCurrentPath(), "TestFolder", "DBT.dat")));
    }
}
