/// <summary>
/// Holds one trim job: input and output paths plus start position and length in seconds, set
/// through either constructor.
/// </summary>
class WAVE_TRIM_INFO {
	public string input;							// 入力
	public string output;							// 出力
	public double start_sec;						// 出力開始位置
	public double length_sec;						// 出力長さ

	public WAVE_TRIM_INFO(string arg_input, string arg_output, double arg_start_sec, double arg_length_sec) {
		input = arg_input;
		output = arg_output;
		start_sec = arg_start_sec;
		length_sec = arg_length_sec;
	}
	/// <summary>
	/// Default values are empty paths and zero times, so callers assign fields afterward.
	/// </summary>
	public WAVE_TRIM_INFO() {
		input = "";
		output = "";
		start_sec = 0;
		length_sec = 0;
	}
};
