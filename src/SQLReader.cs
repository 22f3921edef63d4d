/*
 * Declares an empty MonoBehaviour whose Start and Update hold no code.
 */
using UnityEngine;
using MySql.Data.MySqlClient;
using UnityEngine.Networking;

public class SQLReader : MonoBehaviour
{

    void Start()
    {
    }

    void Update()
    {

    }
}
