using System;
using CSDataLibrary;

/// <summary>
/// One shop product row: prices, sales window, purchase limits and store keys for each platform.
/// </summary>
public class CProductData
{
    /// <summary>
    /// 상품 가격 종류
    /// </summary>
    public enum PRICE_TYPE : int
    {
        gold = 0,                           //   0.골드
        cash = 1,                           //   1.캐쉬
        friendshipScore = 2,                //   2.우정포인트
        soulcoin = 3,                       //   3.소울코인
        honor = 4,                          //   4.아레나 명성
        fire_soulstone = 5,                 //   5.화속성 소울스톤
        water_soulstone = 6,                //   6.수속성 소울스톤
        forest_soulstone = 7,               //   7.목속성 소울스톤
        light_soulstone = 8,                //   8.광속성 소울스톤
        dark_soulstone = 9,                 //   9.암속성 소울스톤
        all_soulstone = 10,                 //  10.모든 소울 스톤
        guild_point = 11,                   //  11.길드 포인트
        NONE = 12,                          //  12.
    }

    /// <summary>
    /// 상품 종류
    /// </summary>
    public enum PRODUCT_TYPE
    {
        NONE,
        RARE_SCROLL_1,                      // 02.희귀 두루마리 (1)
        RARE_SCROLL_10,                     // 03.희귀 두루마리 (10)
        RARE_SCROLL_HONOR_1,                // 04.희귀 두루마리 아레나 명성 최고 기록으로 최초 1회 구입시 소환 확률 증가[명성점수]
        KEY_100,                            // 05.군주 소환권 ×100
        KEY_FRIEND_10,                      // 06.친구를 통한 군주 소환권 ×10
        KEY_FRIEND_50,                      // 07.친구를 통한 군주 소환권 ×50
        KEY_HONOR_10,                       // 08.군주 소환권 (10) 아레나 명성 최고 기록으로 최초 1회 구입시 소환 확률 증가[명성점수]
        ARENA_MAX,                          // 09.후보 슬롯 확장
        ADVENT_MAX,                         // 10.등급제한 결정's
        GOLD_70000,                         // 11.암드 라반느 ×70,000
        GOLD_150000,                        // 12.암드 라반느 ×150,000
        GOLD_505000,                        // 13.암드 라반느 ×505,000
        GOLD_1020000,                       // 14.암드 라반느 ×1,020,000
        EXPX2_1440,                         // 15. 동일한 강화석 대량소모 경험치 2배 (24시간)
        EXPX2_4320,                         // 16. 동일한 강화석 대량소모 경험치 2배 (72시간)
        EXPX2_10080,                        // 17. 동일한 강화석 대량소모 경험치 2배 (168시간)
        SUMMON_4STAR,                       // 18.전설 두루마기 ×4
        SUMMON_5STAR,                       // 19.전설 두루마기 ×5
        MAXMON_1,                           // 20.500년의 결정
        MAXMON_2,                           // 21.500년의 결정 ×2
        MAXMON_3,                           // 22.500년의 결정 ×3
        MAXMON_4,                           // 23.500년의 결정 ×4
        MAXMON_5,                           // 24.500년의 결정 ×5
        SKILLMON_1,                         // 25.계룡석
        SKILLMON_HONOR_1,                   // 26.계룡석 아레나 명성 최고 기록으로 최초 1회 구입시 소환 확률 증가[명성점수]
        SUMMON_4TRANSCEND,                  // 27.초월 에르다 두루마리 ×4
        SUMMON_5TRANSCEND,                  // 28.초월 에르다 두루마리 ×5
        SUMMON_BLACKSKILLMON,               // 29.계룡석 (12%)
        SOULHERO,                           // 30.소울 히어로 스카웃
        SELECT_SUMMON_4STAR,                // 31.전설 두루마리(지정) (4성)
        SELECT_SUMMON_5STAR,                // 32.전설 두루마리(지정) (5성)
        SOULDUNGEONCOST_1,                  // 33.전장의 나팔수
        GUERRILLACOST_1,                    // 34.토벌의 고동
        GOLDENTICKET,                       // 35.황금고양이 티켓
        ITEM_FRIEND_SUMMON,                 // 36.폴 맥스 초대장
        HERO_FRIEND_SUMMON,                 // 37.매버릭 초대장
        NICKNAMEEDIT,                       // 38.닉네임 변경하기
        CASH_1,                             // 39.젬
        CASH_2,                             // 40.젬 가방
        CASH_3,                             // 41.보석상자
        CASH_4,                             // 42.비밀의 보석상자
        CASH_5,                             // 43.비밀의 보석상자 ×2
        CASH_6,                             // 44.비밀의 보석상자 ×3
        PACKAGE_1,                          // 45.가족을 위한 선물
        PACKAGE_2,                          // 46.늑대의 이빨
        PACKAGE_3,                          // 47.에르가의 망토
        PACKAGE_4,                          // 48.마도 도서관
        PACKAGE_5,                          // 49.여신의 기사
        PACKAGE_6,                          // 50.전설 사냥꾼
        PACKAGE_GROWTH,                     // 51.이토제
        PACKAGE_GROWTH2,                    // 52.쿠리라다
        PACKAGE_GROWTH3,                    // 53.푸르진
        PACKAGE_GROWTH4,                    // 54.팜바네이라
        MONTHLY,                            // 55.♦월간 갖가지 보상 1
        MONTHLY_2,                          // 56.♦월간 갖가지 보상 2
        MONTHLYKEY,                         // 57.♦월간 군주 소환권 상점
        BLACKSKILLMON_PACKAGE,              // 58.서큐버스의 선물 상자
        RAINBOW_PACKAGE,                    // 59.기간 한정 택일 보상 상자
        PROMOTION_PACKAGE,                  // 60.상급 백작의 선물 상자
        GOLD_PACKAGE,                       // 61.리오넬의 황금 상자
        SEASON3_PACKAGE,                    // 62.시즌te 플레이어 지원 팩
        PACKAGE_SEQUENTIAL1,                // 63.♦데일리 선물 상자 1
        PACKAGE_SEQUENTIAL2,                // 64.♦데일리 선물 상자 2
        PACKAGE_SEQUENTIAL3,                // 65.♦데일리 선물 상자 3
        PACKAGE_SEQUENTIAL4,                // 66.♦데일리 선물 상자 4
        PACKAGE_STARTER,                    // 67.스타터 키트
        PACKAGE_EQUIPMENT1,                 // 68.장비 제작의 달인
        PACKAGE_EQUIPMENT2,                 // 69.전설 감별사
        SELECT_WEAPON_5,                    // 70.▶♦희귀 무기 선택의 상자
        SELECT_ARMOR_5,                     // 71.▶희귀 갑옷 선택의 상자
        SELECT_ROBE_5,                      // 72.▶♦희귀 로브 선택의 상자
        SELECT_ORB_5,                       // 73.▶희귀 보주 선택의 상자
        SELECT_NECKLACE_5,                  // 74.▶희귀 목걸이 선택의 상자
        SELECT_RING_5,                      // 75.▶♦희귀 반지 선택의 상자
        CH_GRINDER_PACKAGE,                 // 76. 던전 소탕의 지원 꾸러미
        EVENT_PACKAGE,                      // 77.♦스페셜 선물 상자
        CH_EVENT_PACKAGE_THREE1,            // 78.이벤트 던전은 사랑을 싣고
        CH_EVENT_PACKAGE_THREE2,            // 79.보물 찾아라~
        CH_EVENT_PACKAGE_THREE3,            // 80.기사단 창고의 행운
        CH_COSTUME_PACKAGE,                 // 81.기사의 선물 상자
        CH_COSTUME_PACKAGE_4,               // 82.적과의 동침
        CH_COSTUME_PACKAGE_6,               // 83.여전사의 복슬복슬 추리닝!
        CH_COSTUME_PACKAGE_7,               // 84.죽을 것 같아...
        CH_COSTUME_PACKAGE_8,               // 85.힘이 넘쳐흘러요~
        CH_COSTUME_PACKAGE_9,               // 86.주인님… 아얏!
        CH_COSTUME_WEDDING_1,               // 87.영원을 맹세하며..
        CH_COSTUME_WEDDING_2,               // 88.변치 않을 사랑
        CH_COSTUME_JANGSI_1,                // 89.안성맞춤 의상1
        CH_COSTUME_JANGSI_2,                // 90.안성맞춤 의상2
        FIRE_GHOSTNASSER,                   // 91.비어 가든 싸다구
        WATER_GHOSTNASSER,                  // 92.폴 터치
        FOREST_GHOSTNASSER,                 // 93.싸다구가 아닌 부채
        DARK_GHOSTNASSER,                   // 94.교주님 사랑해요~
        LIGHT_GHOSTNASSER,                  // 95.그곳에서 영면.
        SOULSTONE_BLACKSKILLMON,            // 96.소울스톤(지옥의 문37%)
        SOULSTONE_SKILLMON,                 // 97.소울스톤(계룡석)
        SOULSTONE_SCROLL_1,                 // 98.소울스톤(희귀 두루마리(1))
        SOULSTONE_SCROLL_2,                 // 99.소울스톤(희귀 두루마리(10))
        SOULSTONE_SCROLL_3,                 // 100.소울스톤(전설 두루마기)
        SOULSTONE_SCROLL_4,                 // 101.소울스톤(초월 에르다 두루마리)
        SOULSTONE_SCROLL_5,                 // 102.소울스톤(약속의 두루마리)
        COSTUME,                            // 103.▶에델바이스의 용기
        LEVEL_40,                           // 104.홍련의 기사2
        CH_PACKAGE_CHARACTER_1,             // 105.파격적 혜택!!
        CH_PACKAGE_CHARACTER_2,             // 106.코코
        CH_PACKAGE_CHARACTER_3,             // 107.청룡의 리에나
        CH_PACKAGE_CHARACTER_4,             // 108.아델피네
        CH_PACKAGE_HERO5_1,                 // 109.랜덤 상급 기사 5성 뽑기~
        CH_PACKAGE_HERO5_2,                 // 110.5성 지정영웅권!!
        CH_ATTENDANCE_PACKAGE_1,            // 111.두루마리 선물상자
        CH_ATTENDANCE_PACKAGE_2,            // 112.다이아몬드 선물상자
        CH_ATTENDANCE_PACKAGE_3,            // 113.아이폰 7 선물상자
        GUILD_SKILLMON_1,                   // 114.계룡석(길드포인트)
        GUILD_FIRE_GHOSTNASSER,             // 115.비어 가든 싸다구
        GUILD_WATER_GHOSTNASSER,            // 116.폴 터치
        GUILD_FOREST_GHOSTNASSER,           // 117.싸다구가 아닌 부채
        GUILD_DARK_GHOSTNASSER,             // 118.교주님 사랑해요~
        GUILD_LIGHT_GHOSTNASSER,            // 119.그곳에서 영면.
        GUILD_BRONZE_BOX,                   // 121.동상자(길드포인트)
        GUILD_SILVER_BOX,                   // 122.은상자(길드포인트)
        GUILD_HERO_SCOLL,                   // 123.전설 히어로 발굴(길드포인트)
        GUILD_ITEM00,                       // 124.장비 선택권(성물+5)
        GUILD_HERO_DORNA,                   // 125.다수결 영입권
        CH_INDEPENDENCE_PACKAGE_1,          // 126.자신감 넘치는 서포터
        CH_INDEPENDENCE_PACKAGE_2,          // 127.한국형 중형 탱커
        CH_INDEPENDENCE_PACKAGE_3,          // 128.제노사이드라 이건
        SUMMON_BLACKTRANSCEND,              // 129.계룡석
        CH_THANKSGIVING_PACKAGE_1,          // 130.감사를 전합니다
        CH_THANKSGIVING_PACKAGE_2,          // 131.풍성한 추석
        CH_THANKSGIVING_PACKAGE_3,          // 132.이카루스와 한가위
        CH_600DAYS_PACKAGE,                 // 135.이동제한해제
        CH_HALLOWEEN_PACKAGE,               // 136.이동제한해제
        BLACKSKILLMON_HONOR_1,              // 137.─계룡석 아레나 명성 최고 기록으로 구입시 소환 확률 증가[명성점수]
        KEY_HONOR_100,                      // 138.군주 소환권 (100) 아레나 명성 최고 기록으로 최초 1회 구입시 소환 확률 증가[명성점수]
        CH_XMAS_PACKAGE,                    // 139.크리스마스 선물 상자
        CH_NEWYEAR_PACKAGE_1,               // 140.새해 복 많이 받으세요
        CH_NEWYEAR_PACKAGE_2,               // 141.명월관에게 배우는 새해의 풍습
        CH_NEWYEAR_PACKAGE_3,               // 142.이동제한해제
        CH_2YEARS_PACKAGE,                  // 143.파격적인 혜택!
        CH_2018NEWYEAR_PACKAGE_1,           // 146.새해 복 많이 받으세요
        CH_2018NEWYEAR_PACKAGE_2,           // 147.붉은 닭과 함께하는 새해
        CH_2018NEWYEAR_PACKAGE_3,           // 148.이동제한해제
        CH_WHITEDAY_PACKAGE,                // 149.서큐버스의 마음
        CH_BLACKDAY_PACKAGE,                // 150.여기가 아니라면? 그렇다면 책상 밑에?
        CH_800DAYS_PACKAGE                  // 151.공유기의 가호
    }

    /// <summary>
    /// 상점 종류
    /// </summary>
    public enum SHOP_TYPE : int
    {
        ITEM,           // 상점_아이템
        SOUL,           // 상점_소울
        HONOR,          // 상점_아레나
        PACKAGE,        // 상점_패키지
        CRYSTAL,        // 상점_크리스탈
        SOULSTONE,      // 상점_소울 스톤
        GUILD,          // 상점_길드
        NONE,
    }

    public int id;                          // 상품 번호
    public string iconName;                 // 아이콘 명
    public PRODUCT_TYPE productType;        // 상품 종류
    public SHOP_TYPE shopType;              // 상점 종류
    /// <summary>
    /// Selects the world icon group, such as 1 or 2.
    /// </summary>
    public int groupType;                   // 상품그룹_월드아이콘 월드아이콘 정보 결정(1,2,...)
    public int sortType;                    // 이미지 정렬 번호
    public string openDate;                 // 판매 시작 날짜
    public string closeDate;                // 판매 종료 날짜
    public string openDay;                  // 판매 요일
    public int buyLimit;                    // 구입 제한 횟수
    public int buyLimitPeriod;              // 구입 제한 주기
    public string buyLimitGroup;            // 구입 제한 그룹
    public string buyLimitPrev;             // 선행 구입 조건
    public int buyLevel;
    public int buyLimitLevel;               // 노출 레벨
    public int buyExposedLimitLevel;        // 개방 레벨
    /// <summary>
    /// When true, the first price doubles with each purchase count.
    /// </summary>
    public bool square;                     // 2의 제곱 플래그 bool Parse가 안되서 int로 값을 받고 신경 0으로 넣어주기
    public PRICE_TYPE priceType1;           // 골드 타입	
    public int priceValue1;                 // 골드 가격_액면가
    public PRICE_TYPE priceType2;           // 캐쉬 타입	
    public int priceValue2;                 // 캐쉬 가격_액면가
    public int moneyBuy_Android;            // 작살대 가격 _ 안드로이드
    public float moneyBuy_IOS;              // 작살대 가격 _ IOS
    public int saleValue;                   // 세일 가격_할인률
    public bool visibleType;                // 상점 아이템 숨기기(true시 상품 상시 노출 중단)
    public int GiveValue;                   // 구매 재화별 지급 수치
    public string bonusValue;               // 구매 재화별 보상지급량 수치
    public string storeKey_Google;          // 판매 재화별 미들웨어 인식값 수치
    public string storeKey_OneStore;        // 판매 재화별 미들웨어 인식값 수치
    public string storeKey_AppStore;        // 판매 재화별 미들웨어 인식값 수치

    public string KEY { get { return GetKey(id, productType); } }
    /// <summary>
    /// Key in the form id_productType, such as "45_PACKAGE_1"; it uses only the arguments and none
    /// of the instance fields.
    /// </summary>
    public string GetKey(int Id, PRODUCT_TYPE ProductType)
    {
        return Id.ToString() + "_" + ProductType.ToString();
    }

    /// <summary>
    /// For example base 100 with square set gives 100, 200 and 400 for counts 0, 1 and 2; large
    /// counts overflow int.
    /// </summary>
    public int GetBuyPrice1(int buyCount)
    {
        if (square)
        {
            return priceValue1 * (int)Math.Pow(2, buyCount);
        }
        else
        {
            return priceValue1;
        }
    }
}
