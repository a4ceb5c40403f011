/*
 * Numbered kinds whose names repeat their values; the values run 1 to 11, then 53, 54, 88 and 98,
 * then 226 to 255.
 */
using System.Xml.Serialization;
using System.Windows.Controls;
using System.Windows;

namespace Routing {
/// <summary>
/// No member equals zero, so a default ErrorKind matches no named kind.
/// </summary>
internal enum ErrorKind {
Value1 = 1,
Value2 = 2,
Value3 = 3,
Value4 = 4,
Value5 = 5,
Value6 = 6,
Value7 = 7,
Value8 = 8,
Value9 = 9,
Value10 = 10,
Value11 = 11,
Value53 = 53,
Value54 = 54,
Value88 = 88,
Value98 = 98,
Value226 = 226,
Value227 = 227,
Value228 = 228,
Value229 = 229,
Value230 = 230,
Value231 = 231,
Value232 = 232,
Value233 = 233,
Value234 = 234,
Value235 = 235,
Value236 = 236,
Value237 = 237,
Value238 = 238,
Value239 = 239,
Value240 = 240,
Value241 = 241,
Value242 = 242,
Value243 = 243,
Value244 = 244,
Value245 = 245,
Value246 = 246,
Value247 = 247,
Value248 = 248,
Value249 = 249,
Value250 = 250,
Value251 = 251,
Value252 = 252,
Value253 = 253,
Value254 = 254,
Value255 = 255,
}
}
