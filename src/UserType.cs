/*
 * Defines three user types, numbered 0 to 2; Moderator is the default.
 */
using Firebase;
using Firebase.Database;
public enum UserType
{
    Moderator, Standard, System
}
