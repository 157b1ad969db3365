/*
 * Six shader setups, numbered from 0 in declaration order.
 */
using UnityEngine;

public enum ShaderMode{
	ShaderForgeMatcap,
	ShaderForge,
	MatCap,
	Mobile,
	MobileSpecular,
	StandardCustom
}
