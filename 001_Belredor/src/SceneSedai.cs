/*
 * NativeBaseScene subclass whose constructor, Start and Update do nothing.
 */
using UnityEngine;
using Belredor.Data;
using Belredor.Gui;
using MiniJSON;

public class SceneSedai : NativeBaseScene 
{
    public SceneSedai()
    {
        
    }

	void Start()
	{
	}

	void Update()
	{

	}
}
