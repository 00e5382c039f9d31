// The start: does the Unity player's part for the first scene.
using System;

static class Program
{
    static void Main()
    {
    }
}
