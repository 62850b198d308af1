/// <summary>
/// Steering layout; the value is the index into SwipeController.m_Configs and is saved as an int.
/// </summary>
public enum SwiperInputType
{
    Swiper = 0,
    Joysitk = 1,
}
