// The stand-in renderer reads only these technique, pass and parameter declarations: no shader code runs here.
// The animated characters: their depth into the shadow map, then hard or soft shadows.
float4x4 World;
float4x4 View;
float4x4 Projection;
float4x4 Trapezoidal;
float4x4 LightWorldViewProjection;
float4 LightPos;
float4 FogColor;
float FogDensity;
float NearPlane;
float PlaneDivFactor;
texture ShadowMap;
texture PenumbraMap;
texture IntensityMap;

technique SkinDepth { pass P0 { } }
technique SkinHardShadow { pass P0 { } }
technique SkinSoftShadow { pass P0 { } }
