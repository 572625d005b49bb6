// The stand-in renderer reads only these technique, pass and parameter declarations: no shader code runs here.
// The trees: their depth into the shadow map, then lit and fogged in the scene.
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

technique TreeDepth { pass P0 { } }
technique TreeScene { pass P0 { } }
