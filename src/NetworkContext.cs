/*
 * Defines three contexts, numbered 0 to 2; Dev, being 0, is the default.
 */
using Firebase;
using Firebase.Database;

public enum NetworkContext 
{
    Dev,
    Prod,
    Demo
}
