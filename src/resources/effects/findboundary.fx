// The stand-in renderer reads only these technique, pass and parameter declarations: no shader code runs here.
// Marks the shadow map's texels on a depth boundary, the seeds of the penumbra.
float4x4 WorldViewProjection;
texture ShadowMap;
float DeltaZ;
float ShadowMapDelta;

technique FindBoundary { pass P0 { } }
