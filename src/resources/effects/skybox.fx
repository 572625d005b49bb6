// The stand-in renderer reads only these technique, pass and parameter declarations: no shader code runs here.
// One face of the sky box around the camera.
float4x4 World;
float4x4 View;
float4x4 Projection;
texture SkyTexture;

technique SkyBox { pass P0 { } }
