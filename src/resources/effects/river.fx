// The stand-in renderer reads only these technique, pass and parameter declarations: no shader code runs here.
// The river plane, blended over the terrain and fogged.
float4x4 WorldView;
float4x4 Projection;
float4 FogColor;
float FogDensity;
float NearPlane;
float PlaneDivFactor;

technique River { pass P0 { } }
