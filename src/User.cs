/*
 * Serializable user record holding an ID, room, name, role and a color kept as a four-float RGBA
 * array, which SetColor fills and GetColor rebuilds.
 */
using UnityEngine;

[System.Serializable]
public class User
{
    public string uniqueID;

    public float[] color;
    [Header("Variable Readout")]
    public int room;

    [Header("Settings")] public string username = "";
    public UserType userType = UserType.Standard;

    public User()
    {
        
    }
    
    public User(string username, Color color, UserType userType)
    {
        this.username = username;
        this.userType = userType;
        SetColor(color);
    }

    public void AssignUniqueID()
    {
        // Random.Range with ints excludes the maximum, so int.MaxValue itself is never produced.
        uniqueID = Random.Range(int.MinValue, int.MaxValue).ToString();
        Color c = new Color(Random.Range(0.0f, 1.0f), Random.Range(0.0f, 1.0f), Random.Range(0.0f, 1.0f));
        SetColor(c);
    }

    public void SetColor(Color c)
    {
        color = new float[4]; 
        color[0] = c.r;
        color[1] = c.g;
        color[2] = c.b;
        color[3] = c.a;
    }

    public Color GetColor()
    {
        // A User from the empty constructor has no color array and reads as black.
        if (color != null)
        {
            return new Color(color[0], color[1], color[2], color[3]);
        }
        else
        {
            return Color.black;
        }
    }
}
