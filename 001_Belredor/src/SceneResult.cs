/*
 * Adds no behavior to NativeBaseScene; its constructor, Start and Update are empty.
 */
using UnityEngine;
using Belredor.Data;
using Belredor.Gui;
using MiniJSON;

public class SceneResult : NativeBaseScene 
{
    public SceneResult()
    {
        
    }

	void Start()
	{
	}

	void Update()
	{

	}
}
