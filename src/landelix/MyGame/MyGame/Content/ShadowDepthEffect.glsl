// Writes each pixel's distance from the camera as a grey level, nearer lighter.
varying float depth;
#ifdef VERTEX
uniform vec4 World[4];
uniform vec4 View[4];
uniform vec4 Projection[4];
uniform vec4 posFixup;
attribute vec4 Position;

vec4 mul(vec4 p, vec4 m[4]) { return vec4(dot(p, m[0]), dot(p, m[1]), dot(p, m[2]), dot(p, m[3])); }

void main()
{
    vec4 viewPosition = mul(mul(Position, World), View);
    gl_Position = mul(viewPosition, Projection);
    depth = length(viewPosition.xyz);
    gl_Position.y *= posFixup.y;
    gl_Position.xy += posFixup.zw * gl_Position.ww;
    gl_Position.z = gl_Position.z * 2.0 - gl_Position.w;
}
#else
void main()
{
    gl_FragColor = vec4(vec3(clamp(1.0 - depth / 12000.0, 0.0, 1.0)), 1.0);
}
#endif
