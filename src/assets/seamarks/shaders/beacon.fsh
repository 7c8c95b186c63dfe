#version 330 core

// A round blip of the given colour, brightest at its centre.
uniform vec3 blipColor;
uniform float brightness;

in vec2 quadPos;

out vec4 outColor;

void main()
{
    float radius = length(quadPos);
    if (radius > 1.0) discard;
    float glow = (1.0 - radius * radius) * brightness;
    outColor = vec4(blipColor * glow, glow);
}
