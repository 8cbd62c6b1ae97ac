/*
 * Holds an x, y position as doubles plus an orientation string, marked Serializable so serializers
 * can fill it.
 */
using UnityEngine;
using CymaticLabs.Unity3D.Amqp;

// ----------------------------------------------
#region サーバからのレスポンスデータを格納するための構造体
// ----------------------------------------------

[System.Serializable]
public struct ViewConfigMessage
{
    public double x;
    public double y;
    public string orientation;
}
#endregion
