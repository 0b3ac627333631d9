/*
 * SceneIdEnum is a marker attribute with no fields or constructor arguments.
 */
using System;

public class SceneIdEnum : Attribute { }
