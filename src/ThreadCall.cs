/*
 * Defines MANUAL for this file only and declares the parameterless ThreadCallFunc delegate.
 */
#define MANUAL
using UnityEngine;

public delegate void ThreadCallFunc();
