// A laser beam: one flat colour, no lighting.
shader_type spatial;
render_mode unshaded;

uniform vec4 color : source_color = vec4(1.0, 0.0, 0.0, 1.0);

void fragment() {
	ALBEDO = color.rgb;
	ALPHA = color.a;
}
