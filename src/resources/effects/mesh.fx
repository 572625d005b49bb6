// The stand-in renderer reads only these technique, pass and parameter declarations: no shader code runs here.
// The terrain: its depth into the shadow map, then hard (trapezoidal) or soft (JFA-L) shadows.
float4x4 World;
float4x4 View;
float4x4 Projection;
float4x4 Trapezoidal;
float4x4 LightWorldView;
float4x4 LightProjection;
float4 LightPos;
float4 AmbientLight;
float4 FogColor;
float FogDensity;
float NearPlane;
float PlaneDivFactor;
float DepthFactor;
float DepthConstant;
texture ShadowMap;
texture PenumbraMap;
texture IntensityMap;
texture BasicTexture;
texture DetailTexture;

technique DepthMap { pass P0 { } }
technique TrapezoidalShadowMap { pass P0 { } }
technique JfaLightSoftShadow { pass P0 { } }
