return {
  ["blur"] = { name = "模糊", desc = "画面模糊" },
  ["gray"] = { name = "灰度", desc = "画面变为灰度" },
  ["fade"] = { name = "淡入", desc = "启动时画面淡入" },
}
