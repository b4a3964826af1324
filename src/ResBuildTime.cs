/*
 * Holds a constant string recording when the resources were packaged.
 */
using UnityEngine;

public class ResBuildTime
{
	//资源打包时间
	public const string BuildTime = "2017-05-19 12:17:04";
}
